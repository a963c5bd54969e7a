/*
 * Exercises the plug-in's minimap pins and enemy health labels by loading it through World at a
 * chosen Hunting level, spawning copies of World's creature prefabs near the player at the origin
 * and running frames before each check. World.Load clears characters, huds, pins and messages and
 * loads the settings anew, so no test depends on another's order. Settings are changed by
 * assigning config entries directly between frames, and the checks then read the Minimap and
 * EnemyHud singletons and the TMP_Text labels found through Resources.
 */
using Hunting.Patches;
using Hunting.Utils;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Hunting.Tests;

public class MinimapAndHudTests
{
    [Fact]
    public void HuntersInstinctPinsPreyWithinTheRadiusAndFollowsIt()
    {
        // Hunting level 10 is enough for a Deer pin; in the next test a tier 1 level of 11 takes
        // the pin away.
        World.Load(level: 10);
        // The wolf's trophy has no ItemDrop in World, so its tier 4 sprite is the game's pin icon
        // rather than a trophy icon.
        Assert.Equal("mapicon_pin", ObjectDBPatch._SpritesDictTier4["Wolf"].name);
        // Spawned at z 29, the deer is 29 units from the player, and it already carries a
        // Tier1Tracker when it spawns.
        Character deer = World.Spawn("Deer", z: 29f);
        Assert.NotNull(deer.GetComponent<Tier1Tracker>());

        World.Frames();
        // One frame is enough for the pin, which shows the deer's trophy sprite at world size 0.
        Minimap.PinData pin = Assert.Single(Minimap.instance.m_pins);
        Assert.Equal("Deer", pin.m_name);
        Assert.Equal("TrophyDeer", pin.m_icon!.name);
        Assert.Equal(0f, pin.m_worldSize);

        // The pin moves with the deer: at 39 it stays with the new z, at 41 it is gone, so the
        // radius lies between 39 and 41 in this setup.
        deer.transform.position = new Vector3(0f, 0f, 39f);
        World.Frames();
        Assert.Equal(39f, Assert.Single(Minimap.instance.m_pins).m_pos.z);
        deer.transform.position = new Vector3(0f, 0f, 41f);
        World.Frames();
        Assert.Empty(Minimap.instance.m_pins);

        // Coming back in range pins the deer again, and destroying it removes the pin at once,
        // with no frame in between.
        deer.transform.position = new Vector3(0f, 0f, 10f);
        World.Frames();
        Assert.Single(Minimap.instance.m_pins);
        Object.Destroy(deer.gameObject);
        Assert.Empty(Minimap.instance.m_pins);
    }

    [Fact]
    public void APinNeedsTheTierLevelAndAListedCreature()
    {
        World.Load(level: 10);
        World.Spawn("Deer");
        // Levels 11 and 0 both drop the pin and each return to 10 restores it, so the check is
        // made again on later frames and not only once.
        foreach ((int level, bool pinned) in new[] { (10, true), (11, false), (10, true), (0, false), (10, true) })
        {
            Plugin._tier1MeadowsLevel.Value = level;
            World.Frames();
            Assert.Equal(pinned, Minimap.instance.m_pins.Count == 1);
        }

        // With Deer no longer in the tier 1 list, no pin remains even after two frames.
        Plugin._tier1Meadows.Value = "Boar";
        World.Frames(2);
        Assert.Empty(Minimap.instance.m_pins);
    }

    [Fact]
    public void ATier2CreatureFarOffAlongZIsNotPinned()
    {
        // At level 20 a Razorback 100 units off, with x at 0 so the distance is all along z, gets
        // no pin.
        World.Load(level: 20);
        World.Spawn("Razorback_TW", z: 100f);
        World.Frames();
        Assert.Empty(Minimap.instance.m_pins);
    }

    [Fact]
    public void HuntersVisionLabelsEnemiesWithTheirHealthFromTheLevelOn()
    {
        World.Load(level: 15);
        Character deer = World.Spawn("Deer");
        Character boss = World.Spawn("Troll");
        boss.m_boss = true;
        World.Frames();
        // The label is found as the enemyHPText child of this character's hud; a boss's label sits
        // lower, at -7 instead of 6, with a maximum font size of 17.
        TMP_Text label = World.HpLabel(deer);
        Assert.Equal("100%", label.text);
        Assert.Equal(6f, label.rectTransform.anchoredPosition.y);
        Assert.Equal(-7f, World.HpLabel(boss).rectTransform.anchoredPosition.y);
        Assert.Equal(17f, World.HpLabel(boss).fontSizeMax);

        // 25.5 damage leaves 74.5 of 100, shown as 74% but as 75/100 in numerical mode.
        deer.Hit(null, 25.5f);
        World.Frames();
        Assert.Equal("74%", label.text);
        Plugin._displayEnemyHPOptions.Value = Plugin.DisplayOptions.Numerical;
        World.Frames();
        Assert.Equal("75/100", label.text);

        // Turning the option off or setting its level to 16, above the player's 15, empties the
        // label, and each return restores the text.
        foreach ((Toggle enable, int level, string text) in new[] { (Toggle.Off, 15, ""), (Toggle.On, 15, "75/100"), (Toggle.On, 16, ""), (Toggle.On, 15, "75/100") })
        {
            Plugin._displayEnemyHPEnable.Value = enable;
            Plugin._displayEnemyHPLevel.Value = level;
            World.Frames();
            Assert.Equal(text, label.text);
        }
    }

    [Fact]
    public void AnEnemyAfterAnotherPlayersHudStillHasItsLabelRefreshed()
    {
        World.Load(level: 15);
        // A second Player component joins the local one, and the deer's label must still follow
        // its health.
        new GameObject("OtherPlayer").AddComponent<Player>();
        Character deer = World.Spawn("Deer");
        World.Frames();

        // 50 damage from 100 leaves 50%.
        deer.Hit(null, 50f);
        World.Frames();

        Assert.Equal("50%", World.HpLabel(deer).text);
    }
}
