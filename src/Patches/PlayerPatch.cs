/*
 * Lets the Hunting skill be raised through an RPC and publishes the local player's Hunting skill
 * factor.
 */
using HarmonyLib;
using SkillManager;

namespace Hunting.Patches;

[HarmonyPatch]
public class PlayerPatch
{
    /// <summary>
    /// Each player registers an RPC that raises its own Hunting skill by the int factor sent.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.Awake))]
    [HarmonyPostfix]
    private static void Awake_Postfix(Player __instance) =>
	    __instance.m_nview.Register<int>(
		    "Hunting IncreaseSkill",
		    (_, factor) => __instance.RaiseSkill("Hunting", factor));
    
    [HarmonyPostfix]
    [HarmonyPatch(typeof(Player), nameof(Player.Update))]
    private static void Update_Postfix(ref Player __instance)
    {
        // Only the local player writes its factor, and it does so into its ZDO every frame.
        if (__instance != Player.m_localPlayer) return;
        __instance.m_nview.GetZDO().Set("Hunting Skill Factor",
            __instance.GetSkillFactor(SkillManager.Skill.fromName("Hunting")));
    }
}
