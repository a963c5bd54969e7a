// The start: plays the host's part for one hunt. BepInEx's part loads Hunting through the
// Chainloader stand-in; the game's part makes the prefabs, spawns the player and the prey, runs
// frames and shoots each creature with arrows until it dies.
// Usage: dotnet run --project example -- <config folder> [--level N] <creature prefab>...
using BepInEx;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

// Everything after the config folder is a creature name, except an optional "--level N" pair
// anywhere in it. For example, "cfg --level 5 Boar Deer" gives level 5 and the creatures Boar and
// Deer. A trailing "--level" with no value after it stays in the list and is taken as a creature
// name.
List<string> creatures = args.Skip(1).ToList();
int level = 0;
int levelFlag = creatures.IndexOf("--level");
if (levelFlag >= 0 && levelFlag + 1 < creatures.Count)
{
    // int.Parse throws if the value after --level is not a whole number.
    level = int.Parse(creatures[levelFlag + 1]);
    creatures.RemoveRange(levelFlag, 2);
}
// With no arguments at all this list is empty too, so args[0] is only read after this check.
if (creatures.Count == 0)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <config folder> [--level N] <creature prefab>...");
    return 1;
}

// BepInEx's part.
Paths.ConfigPath = Path.GetFullPath(args[0]);
// The game's singletons are added before LoadPlugins, so these objects already exist when
// Hunting's plug-in is created.
GameObject main = new("_GameMain");
main.AddComponent<ZNet>();
ZNetScene scene = main.AddComponent<ZNetScene>();
ObjectDB objectDB = main.AddComponent<ObjectDB>();
main.AddComponent<Minimap>();
main.AddComponent<MessageHud>();
main.AddComponent<EnemyHud>();
// Single throws unless the assembly holds exactly one [BepInPlugin] class.
BaseUnityPlugin plugin = Chainloader.LoadPlugins(typeof(Hunting.Plugin).Assembly).Single();
Console.WriteLine($"Loaded Hunting; settings in {plugin.Config.ConfigFilePath}");

// The game's part: each creature a prefab with a trophy and a meat drop.
GameObject Item(string name)
{
    GameObject item = new(name);
    item.SetActive(false);
    ItemDrop itemDrop = item.AddComponent<ItemDrop>();
    itemDrop.m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
    itemDrop.m_itemData.m_shared.m_icon = new Sprite { name = name };
    // Items are only listed here; UpdateItemHashes builds the hash table from this list after all
    // of them are added.
    objectDB.m_items.Add(item);
    return item;
}
// One meat item is shared by every creature's drop list.
GameObject meat = Item("RawMeat");
foreach (string name in creatures)
{
    GameObject prefab = new(name);
    prefab.SetActive(false);
    prefab.AddComponent<Collider>();
    Character character = prefab.AddComponent<Character>();
    character.m_name = name;
    // Each arrow deals 15 damage, so health goes 40, 25, 10, -5, and the third arrow kills the
    // creature.
    character.m_health = character.m_maxHealth = 40f;
    prefab.AddComponent<CharacterDrop>().m_drops =
    [
        new CharacterDrop.Drop { m_prefab = Item("Trophy" + name), m_chance = 0.5f },
        new CharacterDrop.Drop { m_prefab = meat, m_amountMin = 1, m_amountMax = 3 },
    ];
    scene.m_prefabs.Add(prefab);
}
objectDB.UpdateItemHashes();

Player player = new GameObject("Player").AddComponent<Player>();
Player.m_localPlayer = player;
// GetSkill builds the skill from the definitions in Skills.m_skills and throws if none has this
// type. Hunting must therefore have registered the skill before this line runs.
player.GetSkills().GetSkill(SkillManager.Skill.fromName("Hunting")).m_level = level;
// GetCurrentWeapon returns m_rightItem when it is set, so the player counts as holding this bow.
player.m_rightItem = new ItemDrop.ItemData { m_shared = { m_name = "$item_bow" } };
Console.WriteLine($"Player spawned with Hunting at level {level}, holding a bow");

List<Character> prey = creatures.Select((name, i) =>
{
    // Prefab i belongs to creature i, because scene.m_prefabs started empty and was filled in the
    // same order as the creatures.
    Character spawned = Object.Instantiate(scene.m_prefabs[i]).GetComponent<Character>()!;
    // Creatures stand 8 units apart along x, starting at x = 8, all at z = 10.
    spawned.transform.position = new Vector3(8f * (i + 1), 0f, 10f);
    Console.WriteLine($"Spawned {spawned.gameObject.name} at {spawned.transform.position}");
    return spawned;
}).ToList();
MonoBehaviour.RunFrame();

foreach (Character target in prey)
{
    Console.WriteLine($"Shooting {target.gameObject.name}");
    // A destroyed Unity object tests false. The loop therefore ends only once the target's death
    // has destroyed it.
    while (target)
    {
        Projectile arrow = new GameObject("Arrow").AddComponent<Projectile>();
        arrow.m_owner = player;
        arrow.m_skill = Skills.SkillType.Bows;
        arrow.m_damage = 15f;
        // The hit goes through Projectile.OnHit and then Character.Damage, so anything patched on
        // that path runs for each arrow.
        arrow.OnHit(target.GetComponent<Collider>()!, target.transform.position, false);
        Object.Destroy(arrow.gameObject);
        MonoBehaviour.RunFrame();
        // The target is tested again because the arrow just fired may have killed it.
        if (target && EnemyHud.instance.m_huds.TryGetValue(target, out EnemyHud.HudData? hud))
        {
            // "(none)" is printed when no text named enemyHPText hangs under this creature's HUD.
            TMP_Text? label = Resources.FindObjectsOfTypeAll<TMP_Text>()
                .FirstOrDefault(text => text.name == "enemyHPText" && text.transform.parent == hud.m_gui.transform);
            Console.WriteLine($"{target.gameObject.name} HP label: {label?.text ?? "(none)"}");
        }
    }
}

Object.Destroy(plugin.gameObject);
// The skill is read again, so this shows the level after all the kills.
Console.WriteLine($"Hunting at level {player.GetSkills().GetSkill(SkillManager.Skill.fromName("Hunting")).m_level}; settings saved");
return 0;
