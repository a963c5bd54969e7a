// Plain stand-in for Valheim's HUD and words: messages, the minimap's pins, the enemy HUDs and
// Localization. Nothing is drawn; messages and pins are kept and printed.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class Localization
{
    public static Localization instance { get; } = new();

    private readonly Dictionary<string, string> m_words = new();

    public void AddWord(string key, string text) => m_words[key] = text;

    /// <summary>
    /// Only the whole string is looked up here, and an unknown key comes back unchanged. The game's
    /// Localization replaces each $-word inside the text.
    /// </summary>
    public string Localize(string text) => m_words.GetValueOrDefault(text, text);
}

public class MessageHud : MonoBehaviour
{
    public static MessageHud instance = null!;

    public enum MessageType
    {
        TopLeft = 1,
    }

    public readonly List<(MessageType type, string text, Sprite? icon)> m_messages = new();

    private void Awake() => instance = this;

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite? icon = null)
    {
        m_messages.Add((type, text, icon));
        Console.WriteLine($"Message {type}: {text}");
    }
}

public class Minimap : MonoBehaviour
{
    public static Minimap instance = null!;

    public readonly List<PinData> m_pins = new();
    // The game's own pin icon.
    public readonly Sprite m_pinIcon = new() { name = "mapicon_pin" };

    public enum PinType
    {
        None = -1,
    }

    public class PinData
    {
        public string m_name = "";
        public PinType m_type;
        public Sprite? m_icon;
        public float m_worldSize;
        public Vector3 m_pos;
    }

    private void Awake() => instance = this;

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked)
    {
        PinData pin = new() { m_name = name, m_type = type, m_pos = pos };
        m_pins.Add(pin);
        Console.WriteLine($"Minimap: pin \"{name}\" added at {pos}");
        return pin;
    }

    public void RemovePin(PinData pin)
    {
        if (m_pins.Remove(pin))
            Console.WriteLine($"Minimap: pin \"{pin.m_name}\" removed at {pin.m_pos}");
    }
}

/// <summary>Each frame it shows a HUD for each character that TestShow accepts, then runs UpdateHuds.</summary>
public class EnemyHud : MonoBehaviour
{
    public static EnemyHud instance = null!;

    public float m_maxShowDistance = 30f;
    public readonly Dictionary<Character, HudData> m_huds = new();

    public class HudData
    {
        public Character m_character = null!;
        public GameObject m_gui = null!;
        public TMP_Text m_name = null!;
    }

    private void Awake() => instance = this;

    private void Update()
    {
        foreach (Character character in Character.GetAllCharacters().ToArray())
            if (TestShow(character, true))
                ShowHud(character);
        UpdateHuds();
    }

    /// <summary>Characters other than the local player, within the show distance of it.</summary>
    public bool TestShow(Character c, bool isVisible) =>
        c && Player.m_localPlayer && c != Player.m_localPlayer &&
        (c.transform.position - Player.m_localPlayer!.transform.position).magnitude <= m_maxShowDistance;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowHud(Character c)
    {
        if (m_huds.ContainsKey(c)) return;
        GameObject gui = new("EnemyHud");
        TMP_Text name = new GameObject("Name").AddComponent<TMP_Text>();
        name.transform.parent = gui.transform;
        name.text = Localization.instance.Localize(c.m_name);
        m_huds.Add(c, new HudData { m_character = c, m_gui = gui, m_name = name });
    }

    /// <summary>
    /// The body is empty in this stub, so a HUD is never updated or removed. The game's UpdateHuds
    /// refreshes each HUD and drops those of characters that are gone.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateHuds() { }
}
