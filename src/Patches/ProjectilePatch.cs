/*
 * Before a projectile hit is processed, grants Hunting experience when a player's spear, knife or
 * axe projectile hits a valid character that CharacterPatch.IsPrey accepts. Past a configured
 * level, only targets in the Meadows list still give experience, at a reduced amount.
 */
using System.Linq;
using HarmonyLib;
using SkillManager;
using UnityEngine;

namespace Hunting.Patches;

[HarmonyPatch(typeof(Projectile), nameof(Projectile.OnHit))]
public class ProjectilePatch
{
	private static void Prefix(Projectile __instance, Collider collider, Vector3 hitPoint, bool water)
	{
		if (__instance.m_owner is not Player player)
			return;
		var go = collider ? Projectile.FindHitObject(collider) : null;
		bool validTarget = false;
		bool isCharacter = false;
		IDestructible component = go ? go.GetComponent<IDestructible>() : null;
		if (component != null)
		{
			isCharacter = component is Character;
			if (!__instance.IsValidTarget(component))
				return;
			validTarget = true;
		}
		Character target = component as Character;
		// && binds tighter than ||, so the three skill tests form one term: the hit counts only
		// for spears, knives or axes.
		if (!validTarget || __instance.m_owner == null || !isCharacter ||
		    !target || !CharacterPatch.IsPrey(target) ||
		    __instance.m_skill != Skills.SkillType.Spears && __instance.m_skill != Skills.SkillType.Knives && __instance.m_skill != Skills.SkillType.Axes)
			return;
		
		// If the player has no entry under this key, skill is null.
		player.GetSkills().m_skillData.TryGetValue((Skills.SkillType)Mathf.Abs("Hunting".GetStableHashCode()), out Skills.Skill skill);
	
		var strippedTargetName = target.gameObject.name.Replace("(Clone)", "");

		var Tier1s = Plugin._tier1Meadows.Value.Split(',', ' ');
		// A null skill makes this test false, so the full gain of 1 applies. With a threshold of
		// 50 and a skill level of 60, a target outside the Meadows list gives nothing and one
		// inside it gives 0.2.
		if (Plugin._tier4MountainsLevel.Value > 0 && skill?.m_level > Plugin._tier4MountainsLevel.Value)
		{
			if (Tier1s.Length == 0 || !Tier1s.Contains(strippedTargetName))
				return;
			
			player.RaiseSkill(SkillManager.Skill.fromName("Hunting"), 0.2f);
		}
		else
			player.RaiseSkill(SkillManager.Skill.fromName("Hunting"), 1);
	}
}
