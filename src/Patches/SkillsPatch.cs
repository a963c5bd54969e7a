/*
 * After any skill raise, shows the Hunting skill's level and progress as a top-left message when
 * that display is on.
 */
using HarmonyLib;
using UnityEngine;

namespace Hunting.Patches;

[HarmonyPatch(typeof(Skills), nameof(Skills.RaiseSkill))]
public class SkillsPatch
{
	private static void Postfix(Skills __instance, Skills.SkillType skillType, float factor = 1)
	{
		if (Plugin._displayExpGained.Value == Utils.Toggle.Off) return;
		
		__instance.m_player.GetSkills().m_skillData.TryGetValue((Skills.SkillType)Mathf.Abs("Hunting".GetStableHashCode()), out Skills.Skill skill);
		// A null skill makes the right side null, which never equals skillType, so the method
		// returns.
		if (skillType != skill?.m_info.m_skill) return;

		try
		{
			if (skill.m_level >= 100f) return;
			// Progress is a percent of the next requirement: an accumulator of 3 with a
			// requirement of 12 gives 3 / 0.12 = 25%.
			float percent = (skill.m_accumulator / (skill.GetNextLevelRequirement() / 100));
			__instance.m_player.Message(MessageHud.MessageType.TopLeft,
				$"Level {Utils.Helper.tFloat(skill.m_level, 0)} Hunting [{Utils.Helper.tFloat(skill.m_accumulator, 2)}/{Utils.Helper.tFloat(skill.GetNextLevelRequirement(), 2)}] ({Utils.Helper.tFloat(percent, 0)}%)",
				0, skill.m_info.m_icon);
		}
		catch
		{
			// ignored
		}
	}
}
