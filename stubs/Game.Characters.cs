// Plain stand-in for Valheim's characters, items, drops and projectiles: what Hunting patches and
// calls, with plain bodies. Methods that Hunting patches are kept from inlining so the patches run.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public interface IDestructible
{
    void Damage(HitData hit);
}

public class HitData
{
    public float m_damage;
    public Character? m_attacker;

    public Character? GetAttacker() => m_attacker;
}

public class Character : MonoBehaviour, IDestructible
{
    private static readonly List<Character> s_characters = new();

    public string m_name = "";
    public float m_health = 100f;
    public float m_maxHealth = 100f;
    public int m_level = 1;
    public bool m_boss;
    public ZNetView m_nview = null!;

    public static List<Character> GetAllCharacters() => s_characters;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>() ?? gameObject.AddComponent<ZNetView>();
        s_characters.Add(this);
    }

    private void OnDestroy() => s_characters.Remove(this);

    /// <summary>
    /// The damage goes straight to RPC_Damage here. In the game, Damage sends it through the
    /// character's ZNetView as a network RPC.
    /// </summary>
    public void Damage(HitData hit) => RPC_Damage(0L, hit);

    /// <summary>Takes the damage; at 0 health the character dies.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Damage(long sender, HitData hit)
    {
        if (m_health <= 0f) return;
        m_health -= hit.m_damage;
        if (m_health <= 0f)
            OnDeath();
    }

    /// <summary>A creature drops its CharacterDrop's list and is gone.</summary>
    public virtual void OnDeath()
    {
        GetComponent<CharacterDrop>()?.OnDeath();
        Destroy(gameObject);
    }

    public virtual bool IsPlayer() => false;
    public bool IsBoss() => m_boss;
    public float GetHealth() => m_health;
    public float GetMaxHealth() => m_maxHealth;
    public float GetHealthPercentage() => m_health / m_maxHealth;
    public int GetLevel() => m_level;
    public virtual void RaiseSkill(Skills.SkillType skill, float value = 1f) { }
    public virtual float GetSkillFactor(Skills.SkillType skill) => 0f;
}

public class Humanoid : Character
{
    public ItemDrop m_unarmedWeapon = null!;
    public ItemDrop.ItemData? m_rightItem;

    public override void Awake()
    {
        base.Awake();
        m_unarmedWeapon = new GameObject("PlayerUnarmed").AddComponent<ItemDrop>();
    }

    public ItemDrop.ItemData GetCurrentWeapon() => m_rightItem ?? m_unarmedWeapon.m_itemData;
}

public class Player : Humanoid
{
    public static Player? m_localPlayer;
    private Skills m_skills = null!;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Awake()
    {
        base.Awake();
        m_skills = new Skills { m_player = this };
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update() { }

    public Skills GetSkills() => m_skills;
    public override bool IsPlayer() => true;
    public override void RaiseSkill(Skills.SkillType skill, float value = 1f) => m_skills.RaiseSkill(skill, value);
    public override float GetSkillFactor(Skills.SkillType skill) => m_skills.GetSkillFactor(skill);

    /// <summary>A player is not removed; its skills take the death loss.</summary>
    public override void OnDeath() => m_skills.OnDeath();

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite? icon = null) =>
        MessageHud.instance.ShowMessage(type, msg, amount, icon);
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public SharedData m_shared = new();

        public Sprite? GetIcon() => m_shared.m_icon;
    }

    public class SharedData
    {
        public string m_name = "";
        public Sprite? m_icon;
    }
}

public class CharacterDrop : MonoBehaviour
{
    public Character m_character = null!;
    public List<Drop> m_drops = new();
    // What the last death dropped.
    public List<KeyValuePair<GameObject, int>> m_dropped = new();

    public class Drop
    {
        public GameObject? m_prefab;
        public float m_chance = 1f;
        public bool m_levelMultiplier = true;
        public int m_amountMin = 1;
        public int m_amountMax = 1;
        public bool m_onePerPlayer;
    }

    private void Awake() => m_character = GetComponent<Character>()!;

    /// <summary>Each drop with a prefab, by its chance, with the amount rolled as the plug-in rolls it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<KeyValuePair<GameObject, int>> GenerateDropList()
    {
        List<KeyValuePair<GameObject, int>> drops = new();
        foreach (Drop drop in m_drops)
            if (drop.m_prefab && UnityEngine.Random.value <= drop.m_chance)
                drops.Add(new(drop.m_prefab!, UnityEngine.Random.Range(drop.m_amountMin, drop.m_amountMax)));
        return drops;
    }

    public void OnDeath()
    {
        m_dropped = GenerateDropList();
        foreach (KeyValuePair<GameObject, int> drop in m_dropped)
            Console.WriteLine($"{gameObject.name} dropped {drop.Value} {drop.Key.name}");
    }
}

public class Projectile : MonoBehaviour
{
    public Character? m_owner;
    public Skills.SkillType m_skill;
    public float m_damage;

    /// <summary>Hands the hit to what was hit, if it can take damage and is not the owner.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnHit(Collider collider, Vector3 hitPoint, bool water)
    {
        GameObject? hitObject = collider ? FindHitObject(collider) : null;
        IDestructible? destructible = hitObject ? hitObject!.GetComponent<IDestructible>() : null;
        if (destructible != null && IsValidTarget(destructible))
            destructible.Damage(new HitData { m_damage = m_damage, m_attacker = m_owner });
    }

    public static GameObject FindHitObject(Collider collider) => collider.gameObject;

    public bool IsValidTarget(IDestructible destructible) => destructible != m_owner;
}
