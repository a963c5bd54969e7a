using System.Diagnostics;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The plug-in's state is static and Harmony's patches are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Hunting.Tests;

/// <summary>
/// One game world for the test run, as the stand-in host builds it: the game's singletons and the
/// creature prefabs. Each test loads the plug-in anew through the Chainloader.
/// </summary>
internal static class World
{
    public static readonly string SettingsFile;
    public static readonly Skills.SkillType Hunting = SkillManager.Skill.fromName("Hunting");
    private static readonly ObjectDB s_objectDB;
    private static readonly ZNetScene s_scene;
    private static BaseUnityPlugin? s_plugin;
    private static readonly StringWriter s_printed = new();

    static World()
    {
        Console.SetOut(s_printed);
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "hunting-tests-" + Guid.NewGuid());
        SettingsFile = Path.Combine(Paths.ConfigPath, "seltetor.Hunting.cfg");
        GameObject main = new("_GameMain");
        main.AddComponent<ZNet>();
        s_scene = main.AddComponent<ZNetScene>();
        s_objectDB = main.AddComponent<ObjectDB>();
        main.AddComponent<Minimap>();
        main.AddComponent<MessageHud>();
        main.AddComponent<EnemyHud>();
        GameObject meat = Item("RawMeat", true), hide = Item("LeatherScraps", true);
        foreach (string name in new[] { "Deer", "Boar", "Wolf", "Razorback_TW", "Troll" })
        {
            GameObject prefab = new(name);
            prefab.SetActive(false);
            prefab.AddComponent<Collider>();
            prefab.AddComponent<Character>().m_name = "$enemy_" + name;
            Localization.instance.AddWord("$enemy_" + name, name);
            // The wolf's trophy is no item, so its pin gets the game's own icon. The trophy is
            // neither first nor last, and still gives the icon.
            prefab.AddComponent<CharacterDrop>().m_drops =
                [new() { m_prefab = meat }, new() { m_prefab = Item("Trophy" + name, name != "Wolf") }, new() { m_prefab = hide }];
            s_scene.m_prefabs.Add(prefab);
        }
    }

    private static GameObject Item(string name, bool isItem)
    {
        GameObject item = new(name);
        item.SetActive(false);
        if (isItem)
            item.AddComponent<ItemDrop>().m_itemData.m_shared.m_icon = new Sprite { name = name };
        s_objectDB.m_items.Add(item);
        return item;
    }

    /// <summary>
    /// Clears the world, loads the plug-in from these settings (none: no file) and spawns the local
    /// player at the origin with Hunting at this level, holding a bow.
    /// </summary>
    public static Player Load(string? settings = null, int level = 0)
    {
        if (s_plugin)
            Object.Destroy(s_plugin!.gameObject);
        new Harmony("seltetor.Hunting").UnpatchAll("seltetor.Hunting");
        foreach (Character character in Character.GetAllCharacters().ToList())
            Object.Destroy(character.gameObject);
        EnemyHud.instance.m_huds.Clear();
        Minimap.instance.m_pins.Clear();
        MessageHud.instance.m_messages.Clear();
        ZNet.instance.m_isServer = true;
        ZNet.instance.m_peers.Clear();
        s_printed.GetStringBuilder().Clear();
        Directory.CreateDirectory(Paths.ConfigPath);
        if (settings == null)
            File.Delete(SettingsFile);
        else
            File.WriteAllText(SettingsFile, settings);

        s_plugin = Chainloader.LoadPlugins(typeof(Plugin).Assembly).Single();
        s_objectDB.UpdateItemHashes();
        Player player = new GameObject("Player").AddComponent<Player>();
        Player.m_localPlayer = player;
        player.HuntingSkill().m_level = level;
        player.m_rightItem = Weapon("$item_bow");
        return player;
    }

    public static BaseUnityPlugin Plugin => s_plugin!;

    /// <summary>What the plug-in and the stand-ins printed since the test loaded the plug-in.</summary>
    public static string Printed => s_printed.ToString();

    public static Skills.Skill HuntingSkill(this Player player) => player.GetSkills().GetSkill(Hunting);

    public static ItemDrop.ItemData Weapon(string name) => new() { m_shared = { m_name = name } };

    public static Character Spawn(string prefab, float x = 0f, float z = 10f)
    {
        Character character = Object.Instantiate(s_scene.m_prefabs.Single(p => p.name == prefab)).GetComponent<Character>()!;
        character.transform.position = new Vector3(x, 0f, z);
        return character;
    }

    public static void Hit(this Character target, Character? attacker, float damage = 1f) =>
        target.Damage(new HitData { m_damage = damage, m_attacker = attacker });

    public static void Frames(int count = 1)
    {
        for (int i = 0; i < count; i++)
            MonoBehaviour.RunFrame();
    }

    /// <summary>Runs frames until the condition holds, for work that the file watcher hands on.</summary>
    public static void FramesUntil(Func<bool> condition)
    {
        for (Stopwatch watch = Stopwatch.StartNew(); !condition(); Thread.Sleep(20))
        {
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "timed out");
            MonoBehaviour.RunFrame();
        }
    }

    public static TMP_Text HpLabel(Character character) =>
        Resources.FindObjectsOfTypeAll<TMP_Text>().Single(text =>
            text.name == "enemyHPText" && text.transform.parent == EnemyHud.instance.m_huds[character].m_gui.transform);
}
