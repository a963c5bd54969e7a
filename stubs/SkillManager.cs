// Small working replacement for the SkillManager helper library, written from Hunting's calls: it
// makes a new skill known to the game's Skills, with its icon, description, gain factor and loss.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace SkillManager;

public class Skill
{
    private readonly Skills.SkillDef m_skillDef;

    /// <summary>
    /// Registers the skill with the game. The icon is a resource embedded in the calling assembly;
    /// a missing one is an error.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Skill(string englishName, string iconFile)
    {
        Assembly assembly = Assembly.GetCallingAssembly();
        if (!assembly.GetManifestResourceNames().Any(name => name.EndsWith(iconFile)))
            throw new FileNotFoundException($"{assembly.GetName().Name} has no embedded resource {iconFile}");
        m_skillDef = new Skills.SkillDef
        {
            m_skill = fromName(englishName),
            m_icon = new Sprite { name = Path.GetFileNameWithoutExtension(iconFile) },
            m_description = $"$skilldesc_{englishName.ToLowerInvariant()}",
        };
        Skills.m_skills.RemoveAll(def => def.m_skill == m_skillDef.m_skill);
        Skills.m_skills.Add(m_skillDef);
        Description = new LocalizeKey(m_skillDef.m_description);
    }

    public LocalizeKey Description { get; }

    /// <summary>Whether the library adds its own gain and loss settings; this replacement adds none.</summary>
    public bool Configurable { get; set; } = true;

    /// <summary>Multiplies every gain of the skill.</summary>
    public float SkillGainFactor
    {
        get => m_skillDef.m_increseStep;
        set => m_skillDef.m_increseStep = value;
    }

    /// <summary>Percent of the skill's level lost on death.</summary>
    public int SkillLoss
    {
        get => (int)MathF.Round(m_skillDef.m_deathLowerFactor * 100f);
        set => m_skillDef.m_deathLowerFactor = value / 100f;
    }

    public static Skills.SkillType fromName(string englishName) => (Skills.SkillType)Math.Abs(englishName.GetStableHashCode());
}

public class LocalizeKey(string key)
{
    public LocalizeKey English(string text)
    {
        Localization.instance.AddWord(key, text);
        return this;
    }
}

public static class SkillExtensions
{
    public static float GetSkillFactor(this Character character, string name) => character.GetSkillFactor(Skill.fromName(name));

    public static void RaiseSkill(this Character character, string name, float value = 1f) => character.RaiseSkill(Skill.fromName(name), value);
}
