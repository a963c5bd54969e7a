/*
 * Checks when the plug-in raises the Hunting skill, by how much, what message a raise shows and
 * how prey drops are rebuilt after a hunting hit. Melee hits go through World.Hit with the player
 * as attacker, and thrown weapons through a Projectile's OnHit; the skill's accumulator then shows
 * what was gained. World.Load gives the player a bow and the Hunting level each test names, and a
 * new Load starts each level in the loop test.
 */
using Hunting.Patches;
using Hunting.Utils;
using UnityEngine;
using Xunit;

namespace Hunting.Tests;

public class SkillTests
{
    [Fact]
    public void AHuntingWeaponHitOnListedPreyRaisesHuntingAndMarksTheHunt()
    {
        Player player = World.Load(level: 5);
        Character deer = World.Spawn("Deer");

        // The bow from World.Load counts: one hit on a listed deer adds 1 and sets the hunting
        // flag.
        deer.Hit(player);
        Assert.Equal(1f, player.HuntingSkill().m_accumulator);
        Assert.True(CharacterPatch._isHunting);

        // None of these add anything: a bronze sword, bare hands, and a flint knife on the
        // unlisted troll.
        player.m_rightItem = World.Weapon("$item_sword_bronze");
        deer.Hit(player);
        player.m_rightItem = null;
        deer.Hit(player);
        player.m_rightItem = World.Weapon("$item_knife_flint");
        World.Spawn("Troll").Hit(player);
        Assert.Equal(1f, player.HuntingSkill().m_accumulator);
    }

    [Fact]
    public void MeadowsPreyGiveLessAsTheLevelPasses10And20And30()
    {
        // Worked values for one deer hit: 1 at level 10, 0.8 at 11, 0.5 at 21 and 0.2 at 31, each
        // drop starting just past 10, 20 and 30.
        foreach ((int level, float deer) in new[] { (10, 1f), (11, 0.8f), (21, 0.5f), (31, 0.2f) })
        {
            Player player = World.Load(level: level);
            World.Spawn("Deer").Hit(player);
            Assert.Equal(deer, player.HuntingSkill().m_accumulator, 0.0001f);
            // Prey of other tiers always give 1.
            World.Spawn("Wolf").Hit(player);
            Assert.Equal(deer + 1f, player.HuntingSkill().m_accumulator, 0.0001f);
        }
    }

    /// <summary>
    /// Simulates a thrown weapon: the projectile carries its owner and skill, and OnHit is given
    /// the target's collider at the target's own position.
    /// </summary>
    private static void Throw(Character owner, Character target, Skills.SkillType skill)
    {
        Projectile projectile = new GameObject("Projectile").AddComponent<Projectile>();
        projectile.m_owner = owner;
        projectile.m_skill = skill;
        projectile.OnHit(target.GetComponent<Collider>()!, target.transform.position, false);
    }

    [Fact]
    public void APlayersThrownSpearKnifeOrAxeRaisesHuntingOnListedPrey()
    {
        Player player = World.Load(level: 5);
        // Empty hands, so only the projectile's skill decides.
        player.m_rightItem = null;
        Character deer = World.Spawn("Deer");

        // A spear, a knife and an axe add 1 each, 3 in all.
        Throw(player, deer, Skills.SkillType.Spears);
        Throw(player, deer, Skills.SkillType.Knives);
        Throw(player, deer, Skills.SkillType.Axes);
        Assert.Equal(3f, player.HuntingSkill().m_accumulator);

        // None of these add anything: a bow projectile, a wolf as the owner, and the unlisted
        // troll as the target.
        Throw(player, deer, Skills.SkillType.Bows);
        Throw(World.Spawn("Wolf"), deer, Skills.SkillType.Spears);
        Throw(player, World.Spawn("Troll"), Skills.SkillType.Spears);
        Assert.Equal(3f, player.HuntingSkill().m_accumulator);

        // Above the tier 4 level only Meadows prey give anything, 0.2 a hit.
        player.HuntingSkill().m_level = 41;
        // The wolf adds nothing and the deer adds 0.2, so 3 becomes 3.2.
        Throw(player, World.Spawn("Wolf"), Skills.SkillType.Spears);
        Throw(player, deer, Skills.SkillType.Spears);
        Assert.Equal(3.2f, player.HuntingSkill().m_accumulator, 0.0001f);
    }

    [Fact]
    public void EachRaiseShowsTheProgressTopLeftUnlessTurnedOffOrAt100()
    {
        Player player = World.Load(level: 5);

        // At level 5 one point of the 29.39 needed shows as 3%, since 1/29.39 is about 3.4%.
        player.RaiseSkill(World.Hunting);

        (MessageHud.MessageType type, string text, Sprite? icon) = Assert.Single(MessageHud.instance.m_messages);
        Assert.Equal(MessageHud.MessageType.TopLeft, type);
        Assert.Equal("Level 5 Hunting [1/29.39] (3%)", text);
        Assert.Same(Skills.m_skills.Single(def => def.m_skill == World.Hunting).m_icon, icon);

        // Neither a raise with the display off nor one at level 100 adds a message, so only the
        // first remains.
        Plugin._displayExpGained.Value = Toggle.Off;
        player.RaiseSkill(World.Hunting);
        Plugin._displayExpGained.Value = Toggle.On;
        player.HuntingSkill().m_level = 100;
        player.RaiseSkill(World.Hunting);
        Assert.Single(MessageHud.instance.m_messages);
    }

    [Fact]
    public void TheIncreaseSkillRpcRaisesHuntingAndEachFramePublishesTheFactor()
    {
        Player player = World.Load(level: 30);

        // The RPC's argument, 3, is the amount added.
        player.m_nview.InvokeRPC("Hunting IncreaseSkill", 3);
        Assert.Equal(3f, player.HuntingSkill().m_accumulator);

        // After a frame, level 30 is published to the player's ZDO as a factor of 0.3.
        World.Frames();
        Assert.Equal(0.3f, player.m_nview.GetZDO().GetFloat("Hunting Skill Factor"));
    }

    [Fact]
    public void AfterAHuntingHitPreyDropTheRebuiltList()
    {
        Player player = World.Load(level: 0);
        // One connected peer beside the host makes two players, so the one-per-player trophy comes
        // out as 2.
        ZNet.instance.m_peers.Add(new ZNetPeer());
        Character deer = World.Spawn("Deer");
        deer.m_level = 2;
        CharacterDrop drops = deer.GetComponent<CharacterDrop>()!;
        GameObject meat = drops.m_drops[0].m_prefab!, trophy = drops.m_drops[1].m_prefab!;
        // The default drops are replaced by meat at chance 0.5 and a trophy that ignores the
        // level.
        drops.m_drops =
        [
            new() { m_prefab = meat, m_chance = 0.5f, m_amountMin = 2, m_amountMax = 2 },
            new() { m_prefab = trophy, m_levelMultiplier = false, m_onePerPlayer = true },
        ];

        deer.Hit(player);
        // Level 2 doubles the meat's chance and amount; one trophy per player; no bonus at level 0.
        KeyValuePair<GameObject, int>[] rebuilt = [new(meat, 4), new(trophy, 2)];
        // After the hunting hit GenerateDropList already returns the rebuilt list, and the killing
        // blow drops exactly that list.
        Assert.Equal(rebuilt, drops.GenerateDropList());
        deer.Hit(player, 1000f);
        Assert.Equal(rebuilt, drops.m_dropped);

        // The troll is not listed, so its own 2 meat drop unchanged.
        Character troll = World.Spawn("Troll");
        CharacterDrop trollDrops = troll.GetComponent<CharacterDrop>()!;
        trollDrops.m_drops = [new() { m_prefab = meat, m_amountMin = 2, m_amountMax = 2 }];
        troll.Hit(player, 1000f);
        Assert.Equal([new(meat, 2)], trollDrops.m_dropped);

        // Prey killed by another hit, even after a hunting hit, drops the game's own list.
        player.HuntingSkill().m_level = 100;
        Character boar = World.Spawn("Boar");
        CharacterDrop boarDrops = boar.GetComponent<CharacterDrop>()!;
        boarDrops.m_drops = [new() { m_prefab = meat, m_amountMin = 2, m_amountMax = 2 }];
        // The boar takes a hunting hit first, but the killing hit has no attacker, so its own list
        // of 2 meat drops even at level 100.
        boar.Hit(player);
        boar.Hit(null, 1000f);
        Assert.Equal([new(meat, 2)], boarDrops.m_dropped);
    }

    [Fact]
    public void ABonusAmountIsCappedAt25()
    {
        // At level 100 with a yield factor of 5, the 5-meat entry would grow past 25, and the
        // amount stops at 25.
        Player player = World.Load(level: 100);
        Plugin._huntingYieldFactor.Value = 5f;
        Character deer = World.Spawn("Deer");
        CharacterDrop drops = deer.GetComponent<CharacterDrop>()!;
        GameObject meat = drops.m_drops[0].m_prefab!;
        drops.m_drops = [new() { m_prefab = meat, m_amountMin = 5, m_amountMax = 5 }];

        deer.Hit(player);

        Assert.Equal([new KeyValuePair<GameObject, int>(meat, 25)], drops.GenerateDropList());
    }
}
