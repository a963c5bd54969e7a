/*
 * Registers a Hunting skill and binds every setting of the mod to the BepInEx config file,
 * registering each one with ServerSync so the server can push its values to clients. It then
 * applies the Harmony patches in the assembly and watches the config file for edits. Awake must
 * bind all entries before FillCreatureList runs, because that method reads all eight tier lists
 * into the shared _CreatureList that trackers check against. Later changes flow back through
 * SettingChanged handlers: the tier lists rebuild the creature list, and the exp entries rewrite
 * the skill's gain factor and death loss. File edits reach those handlers through OnConfigChanged
 * and Config.Reload.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Hunting.Utils;
using ServerSync;
using SkillManager;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using static Hunting.Utils.Logging;

namespace Hunting;

/// <summary>
/// The GUID serves as the plugin id here, and below as the Harmony id, the ServerSync id and the
/// base of the config file name.
/// </summary>
[BepInPlugin(modGUID, modName, modVersion)]
public class Plugin : BaseUnityPlugin
{
    private const string modGUID = "seltetor.Hunting";
    public const string modName = "Hunting";
    public const string modAuthor = "seltetor";
    public const string modVersion = "1.3.0";
    public const string modLink = "https://valheim.thunderstore.io/package/seltetor/Hunting/";
    
    /// <summary>
    /// The watcher filter and the existence check in OnConfigChanged rely on this matching the
    /// GUID.cfg file that BepInEx gives the plugin's Config.
    /// </summary>
    private static string configFileName = $"{modGUID}.cfg";
    private static string configFileFullPath = Paths.ConfigPath + Path.DirectorySeparatorChar + configFileName;
    
    private static readonly Harmony _harmony = new(modGUID);
    /// <summary>
    /// The display name and both version fields come from the constants above. Because the minimum
    /// equals the current version, no older version meets the requirement that ServerSync checks.
    /// </summary>
    private static readonly ConfigSync _configSync = new(modGUID)
    {
        DisplayName = modName, CurrentVersion = modVersion, MinimumRequiredVersion = modVersion
    };
    /// <summary>
    /// Registered in Awake as ServerSync's locking entry, so its value decides whether synced
    /// entries are locked.
    /// </summary>
    private static ConfigEntry<Toggle> _serverConfigLocked = null!;
    
    private static ConfigEntry<float> _expGainFactor = null!;
    public static ConfigEntry<float> _huntingYieldFactor = null!;
    
    /// <summary>
    /// Each tier pairs a list of prefab names, separated by commas or spaces, with a required skill
    /// level from 0 to 100.
    /// </summary>
    public static ConfigEntry<string> _tier1Meadows = null!;
    public static ConfigEntry<int> _tier1MeadowsLevel = null!;
    public static ConfigEntry<string> _tier2BlackForest = null!;
    public static ConfigEntry<int> _tier2BlackForestLevel = null!;
    public static ConfigEntry<string> _tier3Swamps = null!;
    public static ConfigEntry<int> _tier3SwampsLevel = null!;
    public static ConfigEntry<string> _tier4Mountains = null!;
    public static ConfigEntry<int> _tier4MountainsLevel = null!;
    public static ConfigEntry<string> _tier5Plains = null!;
    public static ConfigEntry<int> _tier5PlainsLevel = null!;
    public static ConfigEntry<string> _tier6Mistlands = null!;
    public static ConfigEntry<int> _tier6MistlandsLevel = null!;
    public static ConfigEntry<string> _tier7Ashlands = null!;
    public static ConfigEntry<int> _tier7AshlandsLevel = null!;
    public static ConfigEntry<string> _tier8DeepNorth = null!;
    public static ConfigEntry<int> _tier8DeepNorthLevel = null!;
    public static ConfigEntry<float> _detectionRadius = null!;
    
    public static ConfigEntry<Toggle> _displayExpGained = null!;
    
    public static ConfigEntry<Toggle> _displayEnemyHPEnable = null!;
    public static ConfigEntry<int> _displayEnemyHPLevel = null!;
    public enum DisplayOptions { Numerical, Percentage}
    public static ConfigEntry<DisplayOptions> _displayEnemyHPOptions = null!;
    private static ConfigEntry<int> _expLoss = null!;
    
    /// <summary>
    /// Awake creates this first, because the exp handlers there write to it.
    /// </summary>
    private static Skill _hunting = null!;
    
    /// <summary>
    /// Holds the flattened union of the eight tier lists and is rebuilt by FillCreatureList;
    /// Tier2Tracker looks up a creature's name here with Unity's "(Clone)" suffix stripped.
    /// </summary>
    public static readonly List<string> _CreatureList = new();
    
    /// <summary>
    /// Binds one entry and registers it with ServerSync. A sync tag is appended to the description
    /// text, so Detection Radius reads "Detection radius for tracking down prey. [Synced with
    /// Server]". Acceptable values and tags carry over unchanged. With synchronizedConfig false the
    /// entry is still registered, but it is marked as not synchronized.
    /// </summary>
    private ConfigEntry<T> config<T>(string group, string name, T value, ConfigDescription description, bool synchronizedConfig = true)
    {
        ConfigDescription extendedDescription = new(
            description.Description +
            (synchronizedConfig ? " [Synced with Server]" : " [Not Synced with Server]"),
            description.AcceptableValues, description.Tags);
        ConfigEntry<T> configEntry = Config.Bind(group, name,  value, extendedDescription);
        
        SyncedConfigEntry<T> syncedConfigEntry = _configSync.AddConfigEntry(configEntry);
        syncedConfigEntry.SynchronizedConfig = synchronizedConfig;

        return configEntry;
    }

    /// <summary>
    /// Works like config but attaches TextBox as the custom drawer through the tags, so a
    /// configuration manager that honours these attributes draws a multi-line field; it sets no
    /// value range.
    /// </summary>
    private ConfigEntry<T> textAreaConfig<T>(string group, string name, T value, string desc, bool synchronizedConfig = true)
    {
        ConfigurationManagerAttributes attributes = new() { CustomDrawer = TextBox };
        
        return config(group, name, value, new ConfigDescription(desc, null, attributes), synchronizedConfig);
    }
    
    /// <summary>
    /// Watches the config folder for this plugin's file being changed, created or renamed, so hand
    /// edits are reloaded while the game runs. The SynchronizingObject routes each event through
    /// BepInEx's ThreadingHelper, so OnConfigChanged and the handlers it triggers run on the main
    /// thread instead of a watcher thread.
    /// </summary>
    private void ConfigWatcher()
    {
        FileSystemWatcher fileSystemWatcher = new(Paths.ConfigPath, configFileName);
        fileSystemWatcher.Changed += new FileSystemEventHandler(OnConfigChanged);
        fileSystemWatcher.Created += new FileSystemEventHandler(OnConfigChanged);
        fileSystemWatcher.Renamed += new RenamedEventHandler(OnConfigChanged);
        fileSystemWatcher.IncludeSubdirectories = true;
        fileSystemWatcher.SynchronizingObject = ThreadingHelper.SynchronizingObject;
        fileSystemWatcher.EnableRaisingEvents = true;
    }
    
    /// <summary>
    /// Ignores events when the file no longer exists. Reload re-reads the entries, and changed
    /// values fire the SettingChanged handlers set in Awake, which rebuild the creature list or
    /// update the skill. An exception from Reload is caught and reported as two error lines.
    /// </summary>
    private void OnConfigChanged(object sender, FileSystemEventArgs e)
    {
        if (!File.Exists(configFileFullPath)) return;
        
        try
        {
            LogDebug("OnConfigChanged called..");
            Config.Reload();
        }
        catch
        {
            LogError($"There was an issue loading your {configFileName}");
            LogError("Please check your config entries for spelling and format!");
        }
    }

    /// <summary>
    /// The order here matters. The skill exists before the exp handlers use it, all tier entries
    /// exist before FillCreatureList reads them, and all config is bound before PatchAll, so
    /// patched methods find the fields assigned instead of null.
    /// </summary>
    public void Awake()
    {
        // Configurable is turned off; the skill's gain and loss are driven instead by the entries
        // bound near the end of this method.
        _hunting = new Skill(modName, "deericon2.png");
        _hunting.Description.English("Increase item yield when hunting wild animals and pins them on the minimap for easy hunting.");
        _hunting.Configurable = false;

        // AddLockingConfigEntry makes ServerSync read this toggle to decide whether the
        // configuration is locked; it defaults to On.
        _serverConfigLocked = config("1- ServerSync", "Lock Configuration", Toggle.On,
            new ConfigDescription("If On, the configuration is locked and can be changed by server admins only."));
        _configSync.AddLockingConfigEntry(_serverConfigLocked);

        _huntingYieldFactor = config("2- Hunting", "Hunting Yield Factor", 2f,
            new ConfigDescription("Hunting yield factor at skill level 100.",
                new AcceptableValueRange<float>(1f, 5f)));

        _detectionRadius = config("2- Hunting", "Detection Radius", 30f,
            new ConfigDescription("Detection radius for tracking down prey.",
                new AcceptableValueRange<float>(0f, 50f)));
        
        // Every tier list uses the text-area drawer and re-runs FillCreatureList on change, so the
        // shared list follows any edit to any of the eight values.
        _tier1Meadows = textAreaConfig("3- Hunters Instinct", "Tier1 Meadows", "Deer,Boar,Neck,BOH_Hare_Brown,BOH_Hare_Native,BOH_Hare_DarkGrey,BOH_Hare_Exotic,BOH_Hare_White,Fox_TW",
            "Prefab names of creatures you want to track in meadows biome.\n"+
            "(NOTE: You need to logout if you added additional creature while in-game)");
        _tier1Meadows.SettingChanged += (_, _) => FillCreatureList();
        // Levels are whole skill levels from 0 to 100, shown as plain numbers instead of
        // percentages; the defaults rise by 10 per tier, from 10 here to 80 for tier 8.
        _tier1MeadowsLevel = config("3- Hunters Instinct", "Tier1 Meadows Level", 10,
            new ConfigDescription("Required skill level needed to track down prey on meadows biome and pin them on the map.",
                new AcceptableValueRange<int>(0, 100),
                new ConfigurationManagerAttributes { ShowRangeAsPercent = false }));
        
        _tier2BlackForest = textAreaConfig("3- Hunters Instinct", "Tier2 BlackForest", "Razorback_TW,BlackBear_TW",
            "Prefab names of creatures you want to track in blackforest biomes.\n"+
            "(NOTE: You need to logout if you added additional creature while in-game)");
        _tier2BlackForest.SettingChanged += (_, _) => FillCreatureList();
        _tier2BlackForestLevel = config("3- Hunters Instinct", "Tier2 BlackForest Level", 20,
            new ConfigDescription("Required skill level needed to track down prey on blackforest biome and pin them on the map.",
                new AcceptableValueRange<int>(0, 100),
                new ConfigurationManagerAttributes { ShowRangeAsPercent = false }));

        _tier3Swamps = textAreaConfig("3- Hunters Instinct", "Tier3 Swamp", "RottingElk_TW",
            "Prefab names of creatures you want to track in swamp biome.\n"+
            "(NOTE: You need to logout if you added additional creature while in-game)");
        _tier3Swamps.SettingChanged += (_, _) => FillCreatureList();
        _tier3SwampsLevel = config("3- Hunters Instinct", "Tier3 Swamp Level", 30,
            new ConfigDescription("Required skill level needed to track down prey on swamp biome and pin them on the map.",
                new AcceptableValueRange<int>(0, 100),
                new ConfigurationManagerAttributes { ShowRangeAsPercent = false }));

        _tier4Mountains = textAreaConfig("3- Hunters Instinct", "Tier4 Mountain", "Wolf,GrizzlyBear_TW",
            "Prefab names of creatures you want to track in mountain biome.\n"+
            "(NOTE: You need to logout if you added additional creature while in-game)");
        _tier4Mountains.SettingChanged += (_, _) => FillCreatureList();
        _tier4MountainsLevel = config("3- Hunters Instinct", "Tier4 Mountain Level", 40,
            new ConfigDescription("Required skill level needed to track down prey on mountain biome and pin them on the map.",
                new AcceptableValueRange<int>(0, 100),
                new ConfigurationManagerAttributes { ShowRangeAsPercent = false }));

        _tier5Plains = textAreaConfig("3- Hunters Instinct", "Tier5 Plains", "Lox,Prowler_TW",
            "Prefab names of creatures you want to track in plains biome.\n"+
            "(NOTE: You need to logout if you added additional creature while in-game)");
        _tier5Plains.SettingChanged += (_, _) => FillCreatureList();
        _tier5PlainsLevel = config("3- Hunters Instinct", "Tier5 Plains Level", 50,
            new ConfigDescription("Required skill level needed to track down prey on plains biome and pin them on the map.",
                new AcceptableValueRange<int>(0, 100),
                new ConfigurationManagerAttributes { ShowRangeAsPercent = false }));
        
        _tier6Mistlands = textAreaConfig("3- Hunters Instinct", "Tier6 Mistlands", "Hare",
            "Prefab names of creatures you want to track in mistlands biome.\n"+
            "(NOTE: You need to logout if you added additional creature while in-game)");
        _tier6Mistlands.SettingChanged += (_, _) => FillCreatureList();
        _tier6MistlandsLevel = config("3- Hunters Instinct", "Tier6 Mistlands Level", 60,
            new ConfigDescription("Required skill level needed to track down prey on mistlands biome and pin them on the map.",
                new AcceptableValueRange<int>(0, 100),
                new ConfigurationManagerAttributes { ShowRangeAsPercent = false }));

        _tier7Ashlands = textAreaConfig("3- Hunters Instinct", "Tier7 Ashlands", "AshenScorpid_TW,AshenDimetrodon_TW,AshenDrake_TW,AshenCrab_TW",
            "Prefab names of creatures you want to track in ashlands biome.\n"+
            "(NOTE: You need to logout if you added additional creature while in-game)");
        _tier7Ashlands.SettingChanged += (_, _) => FillCreatureList();
        _tier7AshlandsLevel = config("3- Hunters Instinct", "Tier7 Ashlands Level", 70,
            new ConfigDescription("Required skill level needed to track down prey on ashlands biome and pin them on the map.",
                new AcceptableValueRange<int>(0, 100),
                new ConfigurationManagerAttributes { ShowRangeAsPercent = false }));

        _tier8DeepNorth = textAreaConfig("3- Hunters Instinct", "Tier8 DeepNorth", "ArcticBear_TW,ArcticWolf_TW,ArcticDrake_TW,ArcticSerpent_TW",
            "Prefab names of creatures you want to track in deepnorth biome.\n"+
            "(NOTE: You need to logout if you added additional creature while in-game)");
        _tier8DeepNorth.SettingChanged += (_, _) => FillCreatureList();
        _tier8DeepNorthLevel = config("3- Hunters Instinct", "Tier8 DeepNorth Level", 80,
            new ConfigDescription("Required skill level needed to track down prey on deepnorth biome and pin them on the map.",
                new AcceptableValueRange<int>(0, 100),
                new ConfigurationManagerAttributes { ShowRangeAsPercent = false }));
        

        // Settings for showing creature health; the level uses the same 0 to 100 scale as the tier
        // levels.
        _displayEnemyHPEnable = config("4- Hunters Vision", "Enable", Toggle.On,
            new ConfigDescription("If On, creatures health will be displayed in numerical or percentage value."));
        _displayEnemyHPOptions = config("4- Hunters Vision", "Display Creatures Health In", DisplayOptions.Percentage,
            new ConfigDescription("Displays creatures health in either numerical or percentage value."));
        _displayEnemyHPLevel = config("4- Hunters Vision", "Hunters Vision Level", 15,
            new ConfigDescription("Required skill level needed to display creatures health.",
                new AcceptableValueRange<int>(0, 100),
                new ConfigurationManagerAttributes { ShowRangeAsPercent = false }));

        _displayExpGained = config("5- Skills Exp", "Display Exp Gain", Toggle.On,
            new ConfigDescription("Enable/Disable exp gain notification."));

        // The range keeps the factor between 0.01 and 5, so it never reaches zero. The handler
        // covers later changes, and the assignment after it applies the value bound now, because
        // binding does not raise SettingChanged.
        _expGainFactor = config("5- Skills Exp", "Exp Gain Factor", 1f,
            new ConfigDescription("Exp gain factor for Hunting skill.",
                new AcceptableValueRange<float>(0.01f, 5f)));
        _expGainFactor.SettingChanged += (_, _) => _hunting.SkillGainFactor = _expGainFactor.Value;
        _hunting.SkillGainFactor = _expGainFactor.Value;

        // The loss runs from 0 to 100 and defaults to 0; it is applied the same way, with a
        // handler for later changes plus an immediate assignment.
        _expLoss = config("5- Skills Exp", "Exp Loss Amount", 0,
            new ConfigDescription("Skills exp loss on death.",
                new AcceptableValueRange<int>(0, 100)));
        _expLoss.SettingChanged += (_, _) => _hunting.SkillLoss = _expLoss.Value;
        _hunting.SkillLoss = _expLoss.Value;

        FillCreatureList();
        
        _harmony.PatchAll(Assembly.GetExecutingAssembly());
        // Started last, so no reload event can reach a handler before the entries it uses are
        // bound.
        ConfigWatcher();
    }
    
    private void OnDestroy()
    {
        Config.Save();
    }

    /// <summary>
    /// Rebuilds _CreatureList by splitting each tier string on commas and spaces and appending the
    /// pieces tier by tier. A comma followed by a space gives an empty piece: "Deer, Boar" splits
    /// into "Deer", "" and "Boar", and the empty string is appended as well. Before a tier is
    /// appended, each non-empty name already present is warned about and one earlier copy is
    /// removed. So with tier 1 "Deer,Boar" and tier 2 "Boar", the list becomes Deer, Boar, with
    /// that Boar coming from tier 2.
    /// </summary>
    private static void FillCreatureList()
    {
        // Clearing first makes each call a full rebuild, so names deleted from a tier drop out.
        _CreatureList.Clear();
        string[] tier1 = _tier1Meadows.Value.Split(new[] {',', ' '});
        string[] tier2 = _tier2BlackForest.Value.Split(new[] {',', ' '});
        string[] tier3 = _tier3Swamps.Value.Split(new[] {',', ' '});
        string[] tier4 = _tier4Mountains.Value.Split(new[] {',', ' '});
        string[] tier5 = _tier5Plains.Value.Split(new[] {',', ' '});
        string[] tier6 = _tier6Mistlands.Value.Split(new[] {',', ' '});
        string[] tier7 = _tier7Ashlands.Value.Split(new[] {',', ' '});
        string[] tier8 = _tier8DeepNorth.Value.Split(new[] {',', ' '});

        // Names are checked only against entries already in the list from earlier tiers; pieces
        // within the same tier are appended as they are, repeats included.
        if (tier1.Length != 0)
        {
            foreach (string? str in tier1)
            {
                if (_CreatureList.Contains(str) && str != "")
                {
                    LogWarning($"{str} already exists. remove the duplicate prefab name.");
                    _CreatureList.Remove(str);
                }
            }
            _CreatureList.AddRange(tier1);
        }
        
        if (tier2.Length != 0)
        {
            foreach (string? str in tier2)
            {
                if (_CreatureList.Contains(str) && str != "")
                {
                    LogWarning($"{str} already exists. remove the duplicate prefab name.");
                    _CreatureList.Remove(str);
                }
            }

            _CreatureList.AddRange(tier2);
        }

        if (tier3.Length != 0)
        {
            foreach (string? str in tier3)
            {
                if (_CreatureList.Contains(str) && str != "")
                {
                    LogWarning($"{str} already exists. remove the duplicate prefab name.");
                    _CreatureList.Remove(str);
                }
            }

            _CreatureList.AddRange(tier3);
        }

        if (tier4.Length != 0)
        {
            foreach (string? str in tier4)
            {
                if (_CreatureList.Contains(str) && str != "")
                {
                    LogWarning($"{str} already exists. remove the duplicate prefab name.");
                    _CreatureList.Remove(str);
                }
            }

            _CreatureList.AddRange(tier4);
        }

        if (tier5.Length != 0)
        {
            foreach (string? str in tier5)
            {
                if (_CreatureList.Contains(str) && str != "")
                {
                    LogWarning($"{str} already exists. remove the duplicate prefab name.");
                    _CreatureList.Remove(str);
                }
            }

            _CreatureList.AddRange(tier5);
        }
        
        if (tier6.Length != 0)
        {
            foreach (string? str in tier6)
            {
                if (_CreatureList.Contains(str) && str != "")
                {
                    LogWarning($"{str} already exists. remove the duplicate prefab name.");
                    _CreatureList.Remove(str);
                }
            }

            _CreatureList.AddRange(tier6);
        }

        if (tier7.Length != 0)
        {
            foreach (string? str in tier7)
            {
                if (_CreatureList.Contains(str) && str != "")
                {
                    LogWarning($"{str} already exists. remove the duplicate prefab name.");
                    _CreatureList.Remove(str);
                }
            }

            _CreatureList.AddRange(tier7);
        }
        
        if (tier8.Length != 0)
        {
            foreach (string? str in tier8)
            {
                if (_CreatureList.Contains(str) && str != "")
                {
                    LogWarning($"{str} already exists. remove the duplicate prefab name.");
                    _CreatureList.Remove(str);
                }
            }

            _CreatureList.AddRange(tier8);
        }
    }
    
    /// <summary>
    /// This custom drawer draws the entry's string in a multi-line area stretched to the available
    /// space and writes what the area returns back into BoxedValue on each GUI pass. The cast needs
    /// the entry to hold a string, which every entry using this drawer does.
    /// </summary>
    private static void TextBox(ConfigEntryBase entryBase)
    {
        var val = (string)entryBase.BoxedValue;
        entryBase.BoxedValue = GUILayout.TextArea(val, GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true));
    }
}
