/*
 * Builds eight tables, one per tier config list, that map each creature name in the list to an
 * icon sprite, and rebuilds them after ObjectDB.UpdateItemHashes. For each name it finds the
 * creature prefab in ZNetScene, picks one of its drops (preferring one with "trophy" in its name)
 * and takes that item's icon from ObjectDB. The eight GetTier methods repeat the same steps and
 * differ only in the config list they read and the table they fill.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace Hunting.Patches;

[HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.UpdateItemHashes))]
public class ObjectDBPatch
{
	/// <summary>
	/// Keys are the names exactly as written in the config list; values are item icons or the
	/// fallback sprite. Each table is cleared and refilled on every UpdateItemHashes call.
	/// </summary>
	public static readonly IDictionary<string, Sprite> _SpritesDictTier1 = new Dictionary<string, Sprite>();
	public static readonly IDictionary<string, Sprite> _SpritesDictTier2 = new Dictionary<string, Sprite>();
	public static readonly IDictionary<string, Sprite> _SpritesDictTier3 = new Dictionary<string, Sprite>();
	public static readonly IDictionary<string, Sprite> _SpritesDictTier4 = new Dictionary<string, Sprite>();
	public static readonly IDictionary<string, Sprite> _SpritesDictTier5 = new Dictionary<string, Sprite>();
	public static readonly IDictionary<string, Sprite> _SpritesDictTier6 = new Dictionary<string, Sprite>();
	public static readonly IDictionary<string, Sprite> _SpritesDictTier7 = new Dictionary<string, Sprite>();
	public static readonly IDictionary<string, Sprite> _SpritesDictTier8 = new Dictionary<string, Sprite>();
	/// <summary>
	/// Each tier is rebuilt on its own from its own list, so the order of these calls does not
	/// change the result.
	/// </summary>
	private static void Postfix(ObjectDB __instance)
	{
		GetTier1Sprites(__instance);
		GetTier2Sprites(__instance);
		GetTier3Sprites(__instance);
		GetTier4Sprites(__instance);
		GetTier5Sprites(__instance);
		GetTier6Sprites(__instance);
		GetTier7Sprites(__instance);
		GetTier8Sprites(__instance);
	}

	/// <summary>
	/// Fills the first table from the Meadows list.
	/// </summary>
	private static void GetTier1Sprites(ObjectDB objectDB)
	{
		// The table is cleared before the scene check, so if ZNetScene is missing or has no
		// prefabs, the table is left empty rather than holding old entries.
		_SpritesDictTier1.Clear();

		// Splitting on both ',' and ' ' turns "Boar, Neck" into "Boar", "", "Neck"; the empty
		// piece is looked up like any other name.
		var creatures = Plugin._tier1Meadows.Value.Split(',', ' ');
		ZNetScene zNetScene = ZNetScene.instance;

		if (!zNetScene || zNetScene.m_prefabs.Count <= 0) return;
		foreach (var creature in creatures)
		{
			var drop = creature;
			// Names are matched to prefabs by stable hash, and a name with no creature prefab gets
			// no entry.
			GameObject creaturePrefab = zNetScene.GetPrefab(StringExtensionMethods.GetStableHashCode(creature));
			if (creaturePrefab == null)
				continue;

			CharacterDrop characterDrop = creaturePrefab.GetComponent<CharacterDrop>();
			if (characterDrop != null)
			{
				// The first entry in the drop list whose name has "trophy" in it is used; if none
				// has, the first drop's name is used.
				foreach (CharacterDrop.Drop entry in characterDrop.m_drops)
				{
					// With drops [Hide, BoarTrophy], the first pass sets drop to Hide (the first
					// drop) and the second sets it to BoarTrophy, then the loop stops. With
					// [RawMeat, Scraps], drop ends as RawMeat.
					drop = entry.m_prefab.name.ToLower().Contains("trophy") ? entry.m_prefab.name : characterDrop.m_drops[0].m_prefab.name;
					if (entry.m_prefab.name.ToLower().Contains("trophy")) break;
				}
			}
			// With no CharacterDrop or an empty drop list, drop keeps the creature's own name, so
			// the item is looked up by that name.
			GameObject itemPrefab = objectDB.GetItemPrefab(StringExtensionMethods.GetStableHashCode(drop));
			// If no item prefab matches, the creature gets no entry at all, not even the fallback
			// sprite.
			if (itemPrefab == null)
				continue;
			ItemDrop itemDrop = itemPrefab.GetComponent<ItemDrop>();
			if (itemDrop != null)
			{
				// A name repeated in the config list sets the same entry again.
				_SpritesDictTier1[creature] = itemDrop.m_itemData.GetIcon();
				continue;
			}

			// The fallback is used only when the item prefab has no ItemDrop. SingleOrDefault
			// gives null when no loaded sprite has this name and throws if more than one does, and
			// the search runs again for each such creature.
			Sprite defaultSprite = Resources.FindObjectsOfTypeAll<Sprite>().SingleOrDefault(x => x.name == "mapicon_pin");
			_SpritesDictTier1[creature] = defaultSprite;
		}
	}
	
	/// <summary>
	/// Same steps as GetTier1Sprites, reading the Black Forest list into the second table; it is
	/// empty after the call if the scene is not ready.
	/// </summary>
	private static void GetTier2Sprites(ObjectDB objectDB)
	{
		_SpritesDictTier2.Clear();

		var creatures = Plugin._tier2BlackForest.Value.Split(',', ' ');
		ZNetScene zNetScene = ZNetScene.instance;

		if (!zNetScene || zNetScene.m_prefabs.Count <= 0) return;
		foreach (var creature in creatures)
		{
			var drop = creature;
			GameObject creaturePrefab = zNetScene.GetPrefab(StringExtensionMethods.GetStableHashCode(creature));
			if (creaturePrefab == null)
				continue;

			CharacterDrop characterDrop = creaturePrefab.GetComponent<CharacterDrop>();
			if (characterDrop != null)
			{
				foreach (CharacterDrop.Drop entry in characterDrop.m_drops)
				{
					drop = entry.m_prefab.name.ToLower().Contains("trophy") ? entry.m_prefab.name : characterDrop.m_drops[0].m_prefab.name;
					if (entry.m_prefab.name.ToLower().Contains("trophy")) break;
				}
			}
			GameObject itemPrefab = objectDB.GetItemPrefab(StringExtensionMethods.GetStableHashCode(drop));
			if (itemPrefab == null)
				continue;
			ItemDrop itemDrop = itemPrefab.GetComponent<ItemDrop>();
			if (itemDrop != null)
			{
				_SpritesDictTier2[creature] = itemDrop.m_itemData.GetIcon();
				continue;
			}

			Sprite defaultSprite = Resources.FindObjectsOfTypeAll<Sprite>().SingleOrDefault(x => x.name == "mapicon_pin");
			_SpritesDictTier2[creature] = defaultSprite;
		}
	}
	
	/// <summary>
	/// Same steps as GetTier1Sprites for the Swamps list and third table; a name repeated in the
	/// list overwrites its single entry.
	/// </summary>
	private static void GetTier3Sprites(ObjectDB objectDB)
	{
		_SpritesDictTier3.Clear();

		var creatures = Plugin._tier3Swamps.Value.Split(',', ' ');
		ZNetScene zNetScene = ZNetScene.instance;

		if (!zNetScene || zNetScene.m_prefabs.Count <= 0) return;
		foreach (var creature in creatures)
		{
			var drop = creature;
			GameObject creaturePrefab = zNetScene.GetPrefab(StringExtensionMethods.GetStableHashCode(creature));
			if (creaturePrefab == null)
				continue;

			CharacterDrop characterDrop = creaturePrefab.GetComponent<CharacterDrop>();
			if (characterDrop != null)
			{
				foreach (CharacterDrop.Drop entry in characterDrop.m_drops)
				{
					drop = entry.m_prefab.name.ToLower().Contains("trophy") ? entry.m_prefab.name : characterDrop.m_drops[0].m_prefab.name;
					if (entry.m_prefab.name.ToLower().Contains("trophy")) break;
				}
			}
			GameObject itemPrefab = objectDB.GetItemPrefab(StringExtensionMethods.GetStableHashCode(drop));
			if (itemPrefab == null)
				continue;
			ItemDrop itemDrop = itemPrefab.GetComponent<ItemDrop>();
			if (itemDrop != null)
			{
				_SpritesDictTier3[creature] = itemDrop.m_itemData.GetIcon();
				continue;
			}

			Sprite defaultSprite = Resources.FindObjectsOfTypeAll<Sprite>().SingleOrDefault(x => x.name == "mapicon_pin");
			_SpritesDictTier3[creature] = defaultSprite;
		}
	}
	
	/// <summary>
	/// Same steps as GetTier1Sprites for the Mountains list and fourth table; creatures whose drop
	/// item is not found are left out.
	/// </summary>
	private static void GetTier4Sprites(ObjectDB objectDB)
	{
		_SpritesDictTier4.Clear();

		var creatures = Plugin._tier4Mountains.Value.Split(',', ' ');
		ZNetScene zNetScene = ZNetScene.instance;

		if (!zNetScene || zNetScene.m_prefabs.Count <= 0) return;
		foreach (var creature in creatures)
		{
			var drop = creature;
			GameObject creaturePrefab = zNetScene.GetPrefab(StringExtensionMethods.GetStableHashCode(creature));
			if (creaturePrefab == null)
				continue;

			CharacterDrop characterDrop = creaturePrefab.GetComponent<CharacterDrop>();
			if (characterDrop != null)
			{
				foreach (CharacterDrop.Drop entry in characterDrop.m_drops)
				{
					drop = entry.m_prefab.name.ToLower().Contains("trophy") ? entry.m_prefab.name : characterDrop.m_drops[0].m_prefab.name;
					if (entry.m_prefab.name.ToLower().Contains("trophy")) break;
				}
			}
			GameObject itemPrefab = objectDB.GetItemPrefab(StringExtensionMethods.GetStableHashCode(drop));
			if (itemPrefab == null)
				continue;
			ItemDrop itemDrop = itemPrefab.GetComponent<ItemDrop>();
			if (itemDrop != null)
			{
				_SpritesDictTier4[creature] = itemDrop.m_itemData.GetIcon();
				continue;
			}

			Sprite defaultSprite = Resources.FindObjectsOfTypeAll<Sprite>().SingleOrDefault(x => x.name == "mapicon_pin");
			_SpritesDictTier4[creature] = defaultSprite;
		}
	}
	
	/// <summary>
	/// Same steps as GetTier1Sprites for the Plains list and fifth table; keys stay as written in
	/// the config, not as prefab names.
	/// </summary>
	private static void GetTier5Sprites(ObjectDB objectDB)
	{
		_SpritesDictTier5.Clear();

		var creatures = Plugin._tier5Plains.Value.Split(',', ' ');
		ZNetScene zNetScene = ZNetScene.instance;

		if (!zNetScene || zNetScene.m_prefabs.Count <= 0) return;
		foreach (var creature in creatures)
		{
			var drop = creature;
			GameObject creaturePrefab = zNetScene.GetPrefab(StringExtensionMethods.GetStableHashCode(creature));
			if (creaturePrefab == null)
				continue;

			CharacterDrop characterDrop = creaturePrefab.GetComponent<CharacterDrop>();
			if (characterDrop != null)
			{
				foreach (CharacterDrop.Drop entry in characterDrop.m_drops)
				{
					drop = entry.m_prefab.name.ToLower().Contains("trophy") ? entry.m_prefab.name : characterDrop.m_drops[0].m_prefab.name;
					if (entry.m_prefab.name.ToLower().Contains("trophy")) break;
				}
			}
			GameObject itemPrefab = objectDB.GetItemPrefab(StringExtensionMethods.GetStableHashCode(drop));
			if (itemPrefab == null)
				continue;
			ItemDrop itemDrop = itemPrefab.GetComponent<ItemDrop>();
			if (itemDrop != null)
			{
				_SpritesDictTier5[creature] = itemDrop.m_itemData.GetIcon();
				continue;
			}

			Sprite defaultSprite = Resources.FindObjectsOfTypeAll<Sprite>().SingleOrDefault(x => x.name == "mapicon_pin");
			_SpritesDictTier5[creature] = defaultSprite;
		}
	}
	
	/// <summary>
	/// Same steps as GetTier1Sprites for the Mistlands list and sixth table; a creature without
	/// drops is looked up as an item by its own name.
	/// </summary>
	private static void GetTier6Sprites(ObjectDB objectDB)
	{
		_SpritesDictTier6.Clear();

		var creatures = Plugin._tier6Mistlands.Value.Split(',', ' ');
		ZNetScene zNetScene = ZNetScene.instance;

		if (!zNetScene || zNetScene.m_prefabs.Count <= 0) return;
		foreach (var creature in creatures)
		{
			var drop = creature;
			GameObject creaturePrefab = zNetScene.GetPrefab(StringExtensionMethods.GetStableHashCode(creature));
			if (creaturePrefab == null)
				continue;

			CharacterDrop characterDrop = creaturePrefab.GetComponent<CharacterDrop>();
			if (characterDrop != null)
			{
				foreach (CharacterDrop.Drop entry in characterDrop.m_drops)
				{
					drop = entry.m_prefab.name.ToLower().Contains("trophy") ? entry.m_prefab.name : characterDrop.m_drops[0].m_prefab.name;
					if (entry.m_prefab.name.ToLower().Contains("trophy")) break;
				}
			}
			GameObject itemPrefab = objectDB.GetItemPrefab(StringExtensionMethods.GetStableHashCode(drop));
			if (itemPrefab == null)
				continue;
			ItemDrop itemDrop = itemPrefab.GetComponent<ItemDrop>();
			if (itemDrop != null)
			{
				_SpritesDictTier6[creature] = itemDrop.m_itemData.GetIcon();
				continue;
			}

			Sprite defaultSprite = Resources.FindObjectsOfTypeAll<Sprite>().SingleOrDefault(x => x.name == "mapicon_pin");
			_SpritesDictTier6[creature] = defaultSprite;
		}
	}
	
	/// <summary>
	/// Same steps as GetTier1Sprites for the Ashlands list and seventh table; a trophy drop is
	/// preferred over the first drop.
	/// </summary>
	private static void GetTier7Sprites(ObjectDB objectDB)
	{
		_SpritesDictTier7.Clear();

		var creatures = Plugin._tier7Ashlands.Value.Split(',', ' ');
		ZNetScene zNetScene = ZNetScene.instance;

		if (!zNetScene || zNetScene.m_prefabs.Count <= 0) return;
		foreach (var creature in creatures)
		{
			var drop = creature;
			GameObject creaturePrefab = zNetScene.GetPrefab(StringExtensionMethods.GetStableHashCode(creature));
			if (creaturePrefab == null)
				continue;

			CharacterDrop characterDrop = creaturePrefab.GetComponent<CharacterDrop>();
			if (characterDrop != null)
			{
				foreach (CharacterDrop.Drop entry in characterDrop.m_drops)
				{
					drop = entry.m_prefab.name.ToLower().Contains("trophy") ? entry.m_prefab.name : characterDrop.m_drops[0].m_prefab.name;
					if (entry.m_prefab.name.ToLower().Contains("trophy")) break;
				}
			}
			GameObject itemPrefab = objectDB.GetItemPrefab(StringExtensionMethods.GetStableHashCode(drop));
			if (itemPrefab == null)
				continue;
			ItemDrop itemDrop = itemPrefab.GetComponent<ItemDrop>();
			if (itemDrop != null)
			{
				_SpritesDictTier7[creature] = itemDrop.m_itemData.GetIcon();
				continue;
			}

			Sprite defaultSprite = Resources.FindObjectsOfTypeAll<Sprite>().SingleOrDefault(x => x.name == "mapicon_pin");
			_SpritesDictTier7[creature] = defaultSprite;
		}
	}
	
	/// <summary>
	/// Same steps as GetTier1Sprites for the Deep North list and eighth table, which is the last
	/// one Postfix rebuilds.
	/// </summary>
	private static void GetTier8Sprites(ObjectDB objectDB)
	{
		_SpritesDictTier8.Clear();

		var creatures = Plugin._tier8DeepNorth.Value.Split(',', ' ');
		ZNetScene zNetScene = ZNetScene.instance;

		if (!zNetScene || zNetScene.m_prefabs.Count <= 0) return;
		foreach (var creature in creatures)
		{
			var drop = creature;
			GameObject creaturePrefab = zNetScene.GetPrefab(StringExtensionMethods.GetStableHashCode(creature));
			if (creaturePrefab == null)
				continue;

			CharacterDrop characterDrop = creaturePrefab.GetComponent<CharacterDrop>();
			if (characterDrop != null)
			{
				foreach (CharacterDrop.Drop entry in characterDrop.m_drops)
				{
					drop = entry.m_prefab.name.ToLower().Contains("trophy") ? entry.m_prefab.name : characterDrop.m_drops[0].m_prefab.name;
					if (entry.m_prefab.name.ToLower().Contains("trophy")) break;
				}
			}
			GameObject itemPrefab = objectDB.GetItemPrefab(StringExtensionMethods.GetStableHashCode(drop));
			if (itemPrefab == null)
				continue;
			ItemDrop itemDrop = itemPrefab.GetComponent<ItemDrop>();
			if (itemDrop != null)
			{
				_SpritesDictTier8[creature] = itemDrop.m_itemData.GetIcon();
				continue;
			}

			Sprite defaultSprite = Resources.FindObjectsOfTypeAll<Sprite>().SingleOrDefault(x => x.name == "mapicon_pin");
			_SpritesDictTier8[creature] = defaultSprite;
		}
	}
}
