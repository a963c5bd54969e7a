/*
 * Keeps a minimap pin on one tier-2 creature while the local player is near it, has enough skill,
 * and the creature is still listed in _CreatureList. Create must be called first to set the name,
 * icon and range. Each Update then adds, removes or moves the pin, and OnDestroy removes any pin
 * left. A pin is added inside the range and removed only beyond the range plus 10, so with range
 * 30 it appears under 30 and goes away past 40, which stops it from toggling at the edge.
 */
using SkillManager;
using UnityEngine;
using static Hunting.Plugin;

namespace Hunting.Utils;

public class Tier2Tracker : MonoBehaviour
{
    private string m_preyName = null!;
    private Vector2 m_trackRange;
    private Minimap.PinData? m_pinData;
    private Sprite m_pinIcon = null!;

    public void Create(string preyName, float trackRange, Sprite icon)
    {
        m_preyName = preyName;
        m_trackRange = new Vector2(trackRange, trackRange + 10);
        m_pinIcon = icon;
        m_pinData = null;
    }
    
    private void Update()
    {
        Player player = Player.m_localPlayer;
        
        if (!player) return;
        
        Vector3 distance = player.transform.position - transform.position;
        float skillFactor = player.GetSkillFactor("Hunting");
        
        // A level of 0 or less disables the tier, and level 20 needs a skill factor of at least
        // 0.20. The name is compared with Unity's "(Clone)" suffix removed, to match the bare
        // prefab names in _CreatureList.
        if (m_pinData == null && distance.magnitude < m_trackRange.x && _tier2BlackForestLevel.Value > 0 && skillFactor >= _tier2BlackForestLevel.Value/100f && _CreatureList.Contains(gameObject.name.Replace("(Clone)", "")))
        {
            m_pinData = Minimap.instance.AddPin(transform.position, Minimap.PinType.None, m_preyName, false, false);
            m_pinData.m_icon = m_pinIcon;
            m_pinData.m_worldSize = 0;
        } else if (m_pinData != null && distance.magnitude > m_trackRange.y)
        {
            Minimap.instance.RemovePin(m_pinData);
            m_pinData = null;
        }
        else
        {
            // Within the outer range, a pin is still dropped if the tier level was lowered or
            // disabled, the skill fell below it, or the name was removed from the list.
            if (m_pinData != null && (_tier2BlackForestLevel.Value <= 0 || _tier2BlackForestLevel.Value/100f > skillFactor))
            {
                Minimap.instance.RemovePin(m_pinData);
                m_pinData = null;
            }
            else if (m_pinData != null && !_CreatureList.Contains(gameObject.name.Replace("(Clone)", "")))
            {
                Minimap.instance.RemovePin(m_pinData);
                m_pinData = null;
            }
        }
        
        if (m_pinData != null)
        {
            m_pinData.m_pos = transform.position;
        }
    }
    
    private void OnDestroy()
    {
        if (m_pinData == null) return;
        // Any exception from removing the pin during destruction is swallowed.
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
