/*
 * Keeps one minimap pin on its creature while the local player is near, the tier 3 swamps level
 * setting is above zero, the Hunting skill factor reaches it and the creature is listed as prey.
 * Otherwise the pin is removed. Create must run after the component is added to set name, range
 * and icon. Update then adds, moves or removes the pin in m_pinData each frame, and OnDestroy
 * clears any pin left.
 */
using SkillManager;
using UnityEngine;

namespace Hunting.Utils;

public class Tier3Tracker : MonoBehaviour
{
    private string m_preyName;
    private Vector2 m_trackRange;
    private Sprite m_pinIcon;
    private Minimap.PinData m_pinData;

    public void Create(string preyName, float trackRange, Sprite icon)
    {
        m_preyName = preyName;
        // x is the distance at which a pin is added and y, 10 units farther, the distance at which
        // it is removed. With radius 40 a pin appears under 40 and goes beyond 50, so a player at
        // the edge doesn't toggle it.
        m_trackRange = new Vector2(trackRange, trackRange + 10);
        m_pinIcon = icon;
        m_pinData = null;
    }

    private void Update()
    {
        var localPlayer = Player.m_localPlayer;
        if (!localPlayer) return;
        var distance = localPlayer.transform.position - transform.position;
        var skillFactor = localPlayer.GetSkillFactor("Hunting");
        switch (m_pinData)
        {
            // The setting is a percentage: 30 needs a skill factor of at least 0.30.
            case null when distance.magnitude < m_trackRange.x && Plugin._tier3SwampsLevel.Value > 0 && skillFactor >= Plugin._tier3SwampsLevel.Value / 100f && Plugin._CreatureList.Contains(gameObject.name.Replace("(Clone)", "")):
                m_pinData = Minimap.instance.AddPin(transform.position, Minimap.PinType.None, m_preyName, false,false);
                m_pinData.m_icon = m_pinIcon;
                m_pinData.m_worldSize = 0.0f;
                break;
            case not null when distance.magnitude > m_trackRange.y:
                Minimap.instance.RemovePin(m_pinData);
                m_pinData = null;
                break;
            default:
                // A pin still within range is dropped if the tier is switched off, the skill
                // factor has fallen below the threshold, or the creature has left _CreatureList.
                switch (m_pinData)
                {
                    case not null when Plugin._tier3SwampsLevel.Value <= 0 || Plugin._tier3SwampsLevel.Value / 100f > skillFactor:
                        Minimap.instance.RemovePin(m_pinData);
                        m_pinData = null;
                        break;
                    case not null when !Plugin._CreatureList.Contains(gameObject.name.Replace("(Clone)", "")):
                        Minimap.instance.RemovePin(m_pinData);
                        m_pinData = null;
                        break;
                }
                break;
        }
        if (m_pinData != null)
            m_pinData.m_pos = transform.position;
    }

    private void OnDestroy()
    {
        if (m_pinData == null) return;
        try
        {
            Minimap.instance.RemovePin(m_pinData);
            m_pinData = null;
        }
        catch
        {
            // ignored
        }
    }
}
