/*
 * Harmony patches that make a player's kill of listed prey with a bow, knife or spear raise the
 * Hunting skill and, by a skill-based chance, multiply its drops. They also attach minimap
 * trackers to creatures when they wake. The damage prefix in CharacterPatch sets the shared static
 * _isHunting flag on every hit, and the drop postfix in CharacterDropPatch reads it. So the hit
 * must be processed before the drop list is built. IsPrey and the tier icon tables decide which
 * creatures are affected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hunting.Utils;
using HarmonyLib;
using JetBrains.Annotations;
using SkillManager;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Hunting.Patches;

[HarmonyPatch(typeof(CharacterDrop), nameof(CharacterDrop.GenerateDropList))]
public class CharacterDropPatch
{
    [HarmonyPriority(100), UsedImplicitly]
    private static void Postfix(CharacterDrop __instance, ref List<KeyValuePair<GameObject, int>> __result)
    {
        // The flag is set by the damage prefix below, so drops are only changed when the killing
        // hit was a player's hit on prey with a hunting weapon.
        if (!CharacterPatch._isHunting || !__instance.m_character || !Player.m_localPlayer || !CharacterPatch.IsPrey(__instance.m_character)) return;
        // Builds a fresh list from m_drops instead of editing __result, so when it is swapped in
        // it replaces the game's own roll entirely.
        var dropList = new List<KeyValuePair<GameObject, int>>();
        // Each level doubles the factor: level 1 gives 1, level 2 gives 2 and level 3 gives 4. Max
        // keeps it at 1 when the level is 0 or below, since Pow(2, -1) truncates to 0.
        var levelFactor = !__instance.m_character ? 1 : Mathf.Max(1, (int) Mathf.Pow(2f, __instance.m_character.GetLevel() - 1));
        foreach (var drop in __instance.m_drops)
        {
            if (!drop.m_prefab) continue;
            var chance = drop.m_chance;
            if (drop.m_levelMultiplier)
                chance *= levelFactor;
            // Random.value lies in 0 to 1, so a level-scaled chance of 1 or more always passes.
            if (!(Random.value <= chance)) continue;
            // The int overload of Random.Range excludes its max, so min 1 and max 3 yields 1 or 2.
            var amount = Random.Range(drop.m_amountMin, drop.m_amountMax);
            if (drop.m_levelMultiplier)
                amount *= levelFactor;
            // One-per-player entries discard the rolled and scaled amount and take ZNet's player
            // count instead.
            if (drop.m_onePerPlayer)
                amount = ZNet.instance.GetNrOfPlayers();
            if (amount <= 0) continue;
            // The roll is 1 to 99, so Hunting level 40 takes the bonus branch on rolls 1 to 40.
            // With no Hunting entry, skill?.m_level is null, the comparison is false and the plain
            // amount is used.
            var roll = Random.Range(1, 100);
            Player.m_localPlayer.GetSkills().m_skillData.TryGetValue((Skills.SkillType)Mathf.Abs("Hunting".GetStableHashCode()), out var skill);
            if (roll <= skill?.m_level)
            {
                // Yield is factor × (1 + skill factor): factor 2 with skill factor 0.5 gives 3.
                // Amount 2 then becomes 6 minus a random fraction, which truncates to 5 (6 on a
                // zero draw) and is capped at 25.
                var yieldFactor = Plugin._huntingYieldFactor.Value + Plugin._huntingYieldFactor.Value * Player.m_localPlayer.GetSkillFactor("Hunting");
                var bonusAmount = amount * yieldFactor - Random.Range(0f, 1f);
                dropList.Add(new KeyValuePair<GameObject, int>(drop.m_prefab, (int)(bonusAmount >= 25.0f ? 25.0f : bonusAmount)));
            }
            else
                dropList.Add(new KeyValuePair<GameObject, int>(drop.m_prefab, amount));
        }
        // The list is swapped in only when some entry has a prefab; otherwise the game's own
        // result is kept.
        if (__instance.m_drops.Any(drop => drop.m_prefab != null))
            __result = dropList;
    }
}

[HarmonyPatch]
public class CharacterPatch
{
    /// <summary>
    /// Static and shared by every character, so it holds the outcome of the latest RPC_Damage call
    /// on any of them.
    /// </summary>
    public static bool _isHunting;

    [HarmonyPatch(typeof(Character), nameof(Character.RPC_Damage)), HarmonyPrefix]
    private static void RpcDamage_Prefix(Character __instance, HitData hit)
    {
        // Each hit sets the flag anew, so only a hunting hit marks the death it causes.
        _isHunting = false;
        // Non-player attackers, empty or unarmed hands, non-hunting weapons and non-prey targets
        // leave the flag false and grant no experience.
        if (hit.GetAttacker() is not Player player || player.GetCurrentWeapon() == null || player.GetCurrentWeapon() == player.m_unarmedWeapon.m_itemData ||
            !IsUsingHuntingWeapon(player) || !IsPrey(__instance)) return;
        _isHunting = true;
        player.GetSkills().m_skillData.TryGetValue((Skills.SkillType)Mathf.Abs("Hunting".GetStableHashCode()), out var skill);
        var name = __instance.gameObject.name.Replace("(Clone)", "");
        // Splitting on both commas and spaces means "Boar, Deer" also yields an empty entry, which
        // never equals a prefab name.
        var meadowsPrey = Plugin._tier1Meadows.Value.Split(new[] { ',', ' ' });
        // Meadows prey give less experience as level rises: 1 up to level 10, 0.8 above 10, 0.5
        // above 20 and 0.2 above 30. Other prey always give 1.
        if (skill != null && skill.m_level > 30)
            player.RaiseSkill(Skill.fromName("Hunting"), meadowsPrey.Contains(name) ? 0.2f : 1f);
        else if (skill != null && skill.m_level > 20)
            player.RaiseSkill(Skill.fromName("Hunting"), meadowsPrey.Contains(name) ? 0.5f : 1f);
        else if (skill != null && skill.m_level > 10)
            player.RaiseSkill(Skill.fromName("Hunting"), meadowsPrey.Contains(name) ? 0.8f : 1f);
        else
            player.RaiseSkill(Skill.fromName("Hunting"), 1f);
    }

    /// <summary>
    /// Each tier is tried on its own, so a creature found in several tier icon tables gets one
    /// tracker per matching tier.
    /// </summary>
    [HarmonyPatch(typeof(Character), nameof(Character.Awake)), HarmonyPostfix]
    private static void Awake_Postfix(Character __instance)
    {
        AddTier1Tracker(__instance.gameObject);
        AddTier2Tracker(__instance.gameObject);
        AddTier3Tracker(__instance.gameObject);
        AddTier4Tracker(__instance.gameObject);
        AddTier5Tracker(__instance.gameObject);
        AddTier6Tracker(__instance.gameObject);
        AddTier7Tracker(__instance.gameObject);
        AddTier8Tracker(__instance.gameObject);
    }

    /// <summary>
    /// The key is the raw object name, including any "(Clone)" suffix, unlike IsPrey. The tier
    /// getter runs first for that name, and a tracker is attached only if _Tier1Icons then holds an
    /// icon.
    /// </summary>
    private static void AddTier1Tracker(GameObject gameObject)
    {
        var name = gameObject.name;
        var preyName = Localization.instance.Localize(gameObject.GetComponent<Character>().m_name);
        Hunting.Utils.Helper.GetTier1PinIcons(name);
        if (!Hunting.Utils.Helper._Tier1Icons.TryGetValue(name, out var icon))
            return;
        gameObject.AddComponent<Tier1Tracker>().Create(preyName, Plugin._detectionRadius.Value, icon);
    }

    private static void AddTier2Tracker(GameObject gameObject)
    {
        var name = gameObject.name;
        var preyName = Localization.instance.Localize(gameObject.GetComponent<Character>().m_name);
        Hunting.Utils.Helper.GetTier2PinIcons(name);
        if (!Hunting.Utils.Helper._Tier2Icons.TryGetValue(name, out var icon))
            return;
        gameObject.AddComponent<Tier2Tracker>().Create(preyName, Plugin._detectionRadius.Value, icon);
    }

    private static void AddTier3Tracker(GameObject gameObject)
    {
        var name = gameObject.name;
        var preyName = Localization.instance.Localize(gameObject.GetComponent<Character>().m_name);
        Hunting.Utils.Helper.GetTier3PinIcons(name);
        if (!Hunting.Utils.Helper._Tier3Icons.TryGetValue(name, out var icon))
            return;
        gameObject.AddComponent<Tier3Tracker>().Create(preyName, Plugin._detectionRadius.Value, icon);
    }

    private static void AddTier4Tracker(GameObject gameObject)
    {
        var name = gameObject.name;
        var preyName = Localization.instance.Localize(gameObject.GetComponent<Character>().m_name);
        Hunting.Utils.Helper.GetTier4PinIcons(name);
        if (!Hunting.Utils.Helper._Tier4Icons.TryGetValue(name, out var icon))
            return;
        gameObject.AddComponent<Tier4Tracker>().Create(preyName, Plugin._detectionRadius.Value, icon);
    }
    
    private static void AddTier5Tracker(GameObject gameObject)
    {
        var name = gameObject.name;
        var preyName = Localization.instance.Localize(gameObject.GetComponent<Character>().m_name);
        Hunting.Utils.Helper.GetTier5PinIcons(name);
        if (!Hunting.Utils.Helper._Tier5Icons.TryGetValue(name, out var icon))
            return;
        gameObject.AddComponent<Tier5Tracker>().Create(preyName, Plugin._detectionRadius.Value, icon);
    }
    
    private static void AddTier6Tracker(GameObject gameObject)
    {
        var name = gameObject.name;
        var preyName = Localization.instance.Localize(gameObject.GetComponent<Character>().m_name);
        Hunting.Utils.Helper.GetTier6PinIcons(name);
        if (!Hunting.Utils.Helper._Tier6Icons.TryGetValue(name, out var icon))
            return;
        gameObject.AddComponent<Tier6Tracker>().Create(preyName, Plugin._detectionRadius.Value, icon);
    }
    
    private static void AddTier7Tracker(GameObject gameObject)
    {
        var name = gameObject.name;
        var preyName = Localization.instance.Localize(gameObject.GetComponent<Character>().m_name);
        Hunting.Utils.Helper.GetTier7PinIcons(name);
        if (!Hunting.Utils.Helper._Tier7Icons.TryGetValue(name, out var icon))
            return;
        gameObject.AddComponent<Tier7Tracker>().Create(preyName, Plugin._detectionRadius.Value, icon);
    }
    
    private static void AddTier8Tracker(GameObject gameObject)
    {
        var name = gameObject.name;
        var preyName = Localization.instance.Localize(gameObject.GetComponent<Character>().m_name);
        Hunting.Utils.Helper.GetTier8PinIcons(name);
        if (!Hunting.Utils.Helper._Tier8Icons.TryGetValue(name, out var icon))
            return;
        gameObject.AddComponent<Tier8Tracker>().Create(preyName, Plugin._detectionRadius.Value, icon);
    }

    /// <summary>
    /// Exact, case-sensitive match of the name, minus "(Clone)", against Plugin._CreatureList.
    /// </summary>
    public static bool IsPrey(Character character)
    {
        var name = character.gameObject.name.Replace("(Clone)", "");
        return Plugin._CreatureList.Any(creature => name == creature);
    }

    private static bool IsUsingHuntingWeapon(Player player)
    {
        var name = player.GetCurrentWeapon().m_shared.m_name;
        // Case-insensitive substring test, so any weapon whose shared name contains "bow", "knife"
        // or "spear" counts.
        return name.ToLower().Contains("bow") || name.ToLower().Contains("knife") || name.ToLower().Contains("spear");
    }
}
