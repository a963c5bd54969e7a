/*
 * Checks how the plug-in's settings file is created, read back with clamping, reloaded after an
 * edit and written out again, and how settings reach the Hunting skill and the creature list.
 * World.Load writes or deletes seltetor.Hunting.cfg in a fresh temporary folder before the plug-in
 * loads, so each test sets the file's starting contents. After an edit the tests sleep and then
 * call FramesUntil, because the new values show only once frames run on the test thread.
 */
using Hunting.Utils;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Hunting.Tests;

public class SettingsTests
{
    /// <summary>
    /// The creature list built from the default tier settings, 25 names in the exact order the
    /// plug-in must produce.
    /// </summary>
    private const string DefaultCreatures = "Deer,Boar,Neck,BOH_Hare_Brown,BOH_Hare_Native,BOH_Hare_DarkGrey,BOH_Hare_Exotic,BOH_Hare_White,Fox_TW," +
        "Razorback_TW,BlackBear_TW,RottingElk_TW,Wolf,GrizzlyBear_TW,Lox,Prowler_TW,Hare," +
        "AshenScorpid_TW,AshenDimetrodon_TW,AshenDrake_TW,AshenCrab_TW,ArcticBear_TW,ArcticWolf_TW,ArcticDrake_TW,ArcticSerpent_TW";

    [Fact]
    public void LoadingIntoAnEmptyFolderWritesEveryDefaultRegistersTheSkillAndPatches()
    {
        // With no settings, Load deletes the file, so every default is written out.
        World.Load();

        string[] lines = File.ReadAllLines(World.SettingsFile);
        // Each entry line has the form "Key = Value", so counting " = " counts the entries: 25.
        Assert.Equal(25, lines.Count(line => line.Contains(" = ")));
        Assert.Contains("Lock Configuration = On", lines);
        Assert.Contains("Tier4 Mountain = Wolf,GrizzlyBear_TW", lines);
        Assert.Contains("Display Creatures Health In = Percentage", lines);
        Assert.Contains("## Exp gain factor for Hunting skill. [Synced with Server]", lines);
        Assert.Equal(DefaultCreatures.Split(','), Plugin._CreatureList);
        // The skill's registration is checked through its icon and its localized description.
        Skills.SkillDef hunting = Skills.m_skills.Single(def => def.m_skill == World.Hunting);
        Assert.Equal("deericon2", hunting.m_icon!.name);
        Assert.StartsWith("Increase item yield", Localization.instance.Localize(hunting.m_description));
        // 12 is the number of methods Harmony reports as patched under the plug-in's id.
        Assert.Equal(12, new HarmonyLib.Harmony("seltetor.Hunting").GetPatchedMethods().Count());

        // Destroying the plug-in's GameObject writes the current values, so the changed radius of
        // 12 appears in the file.
        Plugin._detectionRadius.Value = 12f;
        Object.Destroy(World.Plugin.gameObject);
        Assert.Contains("Detection Radius = 12", File.ReadAllLines(World.SettingsFile));
    }

    [Fact]
    public void ValuesInTheFileAreReadBackClampedAndSetTheSkillsGainAndLoss()
    {
        // Only a few keys are given; a level of 150 lies above the range and is read back as 100.
        Player player = World.Load("""
            [3- Hunters Instinct]
            Tier1 Meadows = Deer
            Tier1 Meadows Level = 150
            [4- Hunters Vision]
            Display Creatures Health In = Numerical
            [5- Skills Exp]
            Exp Gain Factor = 2.5
            Exp Loss Amount = 50
            """, level: 40);

        Assert.Equal(100, Plugin._tier1MeadowsLevel.Value);
        Assert.Equal(Plugin.DisplayOptions.Numerical, Plugin._displayEnemyHPOptions.Value);
        Assert.Equal("Deer", Plugin._CreatureList[0]);
        Assert.DoesNotContain("Boar", Plugin._CreatureList);
        // Loading fills in every missing entry, bringing the count back to 25.
        Assert.Equal(25, File.ReadAllLines(World.SettingsFile).Count(line => line.Contains(" = ")));

        // One raise with a gain factor of 2.5 adds 2.5; dying at level 40 with a loss amount of 50
        // leaves 20, half the level.
        player.RaiseSkill(World.Hunting);
        Assert.Equal(2.5f, player.HuntingSkill().m_accumulator);
        player.OnDeath();
        Assert.Equal(20f, player.HuntingSkill().m_level);
    }

    [Fact]
    public void EditingTheFileReloadsItOnTheMainThread()
    {
        Player player = World.Load(level: 10);
        // Two edits in one write: a duplicate Deer in tier 4 and a gain factor of 3.
        string edited = File.ReadAllText(World.SettingsFile)
            .Replace("Tier4 Mountain = Wolf,GrizzlyBear_TW", "Tier4 Mountain = Wolf,Deer")
            .Replace("Exp Gain Factor = 1", "Exp Gain Factor = 3");

        File.WriteAllText(World.SettingsFile, edited);
        // Even after the sleep the old list stands; it changes only once frames run.
        Thread.Sleep(200);
        Assert.Contains("GrizzlyBear_TW", Plugin._CreatureList);
        World.FramesUntil(() => !Plugin._CreatureList.Contains("GrizzlyBear_TW"));

        // The duplicate is reported and only one Deer is kept, placed after Wolf, so the tier 4
        // occurrence is the one that stays.
        Assert.Contains("Deer already exists. remove the duplicate prefab name.", World.Printed);
        Assert.Single(Plugin._CreatureList, "Deer");
        Assert.True(Plugin._CreatureList.IndexOf("Deer") > Plugin._CreatureList.IndexOf("Wolf"));
        player.RaiseSkill(World.Hunting);
        Assert.Equal(3f, player.HuntingSkill().m_accumulator);
    }

    [Fact]
    public void AFileThatCannotBeLoadedLogsTheErrorsAndKeepsTheValues()
    {
        World.Load();

        // A line without " = " makes the file fail to load, so the radius of 5 in it is never
        // applied.
        File.WriteAllText(World.SettingsFile, "[2- Hunting]\nDetection Radius = 5\nthis is not a setting\n");
        World.FramesUntil(() => World.Printed.Contains("Please check your config entries for spelling and format!"));

        Assert.Contains("There was an issue loading your seltetor.Hunting.cfg", World.Printed);
        // 30 is the value from before the edit, kept because the load failed.
        Assert.Equal(30f, Plugin._detectionRadius.Value);
    }

    [Fact]
    public void TheTextAreaDrawerStoresWhatIsTyped()
    {
        World.Load();
        // Each tier entry carries one ConfigurationManagerAttributes tag whose CustomDrawer draws
        // a text area.
        var drawer = (ConfigurationManagerAttributes)Plugin._tier2BlackForest.Description.Tags.Single();

        // GUILayout.TextArea returns typedText once and then clears it, which plays the user
        // typing this list.
        GUILayout.typedText = "Razorback_TW,Lox";
        drawer.CustomDrawer!(Plugin._tier2BlackForest);

        Assert.Equal("Razorback_TW,Lox", Plugin._tier2BlackForest.Value);
        // Storing the typed value rebuilds the creature list at once, with no frame, and a level
        // entry is not shown as a percent.
        Assert.DoesNotContain("BlackBear_TW", Plugin._CreatureList);
        Assert.False(((ConfigurationManagerAttributes)Plugin._tier2BlackForestLevel.Description.Tags.Single()).ShowRangeAsPercent);
    }
}
