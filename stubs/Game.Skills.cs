// Plain stand-in for Valheim's skills: the skill definitions the game knows, each player's skill
// levels, raising them and the loss on death.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Skills
{
    /// <summary>The skills the game knows; a skill library adds its own here.</summary>
    public static readonly List<SkillDef> m_skills = new();

    public Player m_player = null!;
    public Dictionary<SkillType, Skill> m_skillData = new();

    public enum SkillType
    {
        None,
        Spears,
        Knives,
        Axes,
        Bows,
    }

    public class SkillDef
    {
        public SkillType m_skill;
        public Sprite? m_icon;
        public string m_description = "";
        public float m_increseStep = 1f;
        // Share of the level lost on death, 0 to 1.
        public float m_deathLowerFactor;
    }

    public class Skill(SkillDef info)
    {
        public SkillDef m_info = info;
        public float m_level;
        public float m_accumulator;

        /// <summary>Raises by the definition's step times the factor, one level at a time, up to 100.</summary>
        public void Raise(float factor)
        {
            if (m_level >= 100f) return;
            m_accumulator += m_info.m_increseStep * factor;
            if (m_accumulator < GetNextLevelRequirement()) return;
            m_level += 1f;
            m_accumulator = 0f;
        }

        public float GetNextLevelRequirement() => Mathf.Pow(m_level + 1f, 1.5f) * 2f;
    }

    public Skill GetSkill(SkillType skillType)
    {
        if (!m_skillData.TryGetValue(skillType, out Skill? skill))
            m_skillData[skillType] = skill = new Skill(m_skills.First(def => def.m_skill == skillType));
        return skill;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RaiseSkill(SkillType skillType, float factor = 1f) => GetSkill(skillType).Raise(factor);

    public float GetSkillFactor(SkillType skillType) =>
        m_skillData.TryGetValue(skillType, out Skill? skill) ? skill.m_level / 100f : 0f;

    public void OnDeath()
    {
        foreach (Skill skill in m_skillData.Values)
        {
            skill.m_level -= skill.m_level * skill.m_info.m_deathLowerFactor;
            skill.m_accumulator = 0f;
        }
    }
}
