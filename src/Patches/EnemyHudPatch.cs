/*
 * Adds an HP label to the HUD of non-player characters once the local player's Hunting skill
 * reaches a configured level. A prefix/postfix pair on ShowHud spots a newly created HUD and
 * clones its name label as the HP label, which is kept per HudData in a weak table. The UpdateHuds
 * postfix finds that label on each refresh and rewrites or blanks it from the same settings.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using HarmonyLib;
using SkillManager;
using TMPro;
using UnityEngine;

namespace Hunting.Patches;

[HarmonyPatch]
public class EnemyHudPatch
{
	/// <summary>
	/// Weak keys let an entry go once its HudData is no longer referenced; a HUD missing from this
	/// table just gets no HP text.
	/// </summary>
	private static readonly ConditionalWeakTable<EnemyHud.HudData, TMP_Text> HpText = new();

    
    
    // Show enemy HP text
    [HarmonyPrefix]
    [HarmonyPatch(typeof(EnemyHud), nameof(EnemyHud.ShowHud))]
    private static void ShowHud_Prefix(ref EnemyHud __instance, ref Character c, ref bool __state) =>
	    __state = __instance.m_huds.ContainsKey(c);

    /// <summary>
    /// __state holds whether the character had a HUD before ShowHud ran, so only a HUD created by
    /// this call gets a label, and each new HudData is added to HpText once.
    /// </summary>
    [HarmonyPostfix]
    [HarmonyPatch(typeof(EnemyHud), nameof(EnemyHud.ShowHud))]
    private static void ShowHud_Postfix(ref EnemyHud __instance, ref Character c, ref bool __state)
    {
        if (__state || !__instance.m_huds.TryGetValue(c, out EnemyHud.HudData hudData)) return;
        // Ignore if non-enemy
        if (c.IsPlayer() || c == null || Player.m_localPlayer == null || c == Player.m_localPlayer) return;
        
        // The configured level is compared as a fraction: a level of 25 needs a skill factor of at
        // least 0.25.
        if(Plugin._displayEnemyHPEnable.Value == Utils.Toggle.Off ||
           Plugin._displayEnemyHPLevel.Value <= 0 ||
           !(Player.m_localPlayer.GetSkillFactor("Hunting") >= Plugin._displayEnemyHPLevel.Value / 100f)) return;
        
        // The clone takes the name label's font and parent, and is then moved away from it below.
        TMP_Text text = Object.Instantiate(hudData.m_name, hudData.m_name.transform.parent);
        text.name = "enemyHPText";

        switch (Plugin._displayEnemyHPOptions.Value)
        {
            case Plugin.DisplayOptions.Numerical:
                float health = hudData.m_character.GetHealth();
                float maxHealth = hudData.m_character.GetMaxHealth();
                // Values are rounded to whole numbers: 37.6 of 120 shows as "38/120".
                text.text = $"{health:0}/{maxHealth:0}";
                break;
            case Plugin.DisplayOptions.Percentage:
                float healthPercentage = hudData.m_character.GetHealthPercentage();
                // The value is floored, not rounded: a fraction of 0.456 shows "45%".
                text.text = $"{Mathf.FloorToInt(healthPercentage * 100)}%";
                break;
        }
        text.color = Color.white;

        // Lower text if boss
        if (c.IsBoss())
        {
            text.rectTransform.anchoredPosition = new Vector2(text.rectTransform.anchoredPosition.x, -7);
            text.fontSizeMax = 17;
            text.fontSizeMin = 10;
        }
        else
        {
            text.rectTransform.anchoredPosition = new Vector2(text.rectTransform.anchoredPosition.x, 6);
            text.fontSizeMax = 13;
            text.fontSizeMin = 7;
        }
        
        HpText.Add(hudData, text);
    }
    
        
    [HarmonyPatch(typeof(EnemyHud), nameof(EnemyHud.UpdateHuds))]
    [HarmonyPostfix]
    static void UpdateHuds_Postfix(ref EnemyHud __instance)
    {
        // At most one hidden or destroyed character is removed per call. The removal waits until
        // after the loop because m_huds cannot change while it is enumerated, and any others found
        // in the same pass wait for later refreshes.
        Character characterToRemove = null;
        foreach (EnemyHud.HudData hudData in __instance.m_huds.Select(hud => hud.Value))
        {
	        if (!hudData.m_character || !__instance.TestShow(hudData.m_character, true))
	        {
		        if (characterToRemove != null) continue;
		        characterToRemove = hudData.m_character;
		        Object.Destroy(hudData.m_gui);
		        continue;
	        }

	        // A player's HUD gets no HP text; the HUDs after it are still refreshed.
	        if (hudData.m_character.IsPlayer()) continue;     
	        // Labels are made only when a HUD first appears, so a HUD shown while the display was
	        // off or the skill was too low stays without one.
	        if (!HpText.TryGetValue(hudData, out TMP_Text text)) continue;

	        if (hudData.m_character == null || Player.m_localPlayer == null || hudData.m_character == Player.m_localPlayer)
		        return;
	        // Update enemy HP text
	        if ((Plugin._displayEnemyHPEnable.Value == Utils.Toggle.On) &&
	            Plugin._displayEnemyHPLevel.Value > 0 &&
	            Player.m_localPlayer.GetSkillFactor("Hunting") >= Plugin._displayEnemyHPLevel.Value / 100f)
	        {
		        switch (Plugin._displayEnemyHPOptions.Value)
		        {
			        case Plugin.DisplayOptions.Numerical:
				        float health = hudData.m_character.GetHealth();
				        float maxHealth = hudData.m_character.GetMaxHealth();
				        text.text = $"{health:0}/{maxHealth:0}";
				        break;
			        case Plugin.DisplayOptions.Percentage:
				        float healthPercentage = hudData.m_character.GetHealthPercentage();
				        text.text = $"{Mathf.FloorToInt(healthPercentage * 100)}%";
				        break;
		        }
		        continue;
	        }

	        // Disable enemy HP text
	        if(Plugin._displayEnemyHPEnable.Value != Utils.Toggle.Off &&
	           Plugin._displayEnemyHPLevel.Value > 0 &&
	           Player.m_localPlayer.GetSkillFactor("Hunting") >= Plugin._displayEnemyHPLevel.Value / 100f) continue;
	        // The label keeps its place with empty text and is filled again once the conditions
	        // hold.
	        text.text = "";
        }

        if (characterToRemove)
	        __instance.m_huds.Remove(characterToRemove);
    }
}
