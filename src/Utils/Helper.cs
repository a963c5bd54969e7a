/*
 * Provides a float truncation helper and, for each of the eight tiers, a cache that maps a prey
 * name to the map-pin sprite chosen for it. Each GetTierNPinIcons method fills its tier's cache on
 * demand. It tries the keys of the matching ObjectDBPatch sprite dictionary as case-insensitive
 * regular expressions against the prey name and stores the sprite of the first key that matches. A
 * later call for a cached prey returns at once, while a prey that no key matches is searched again
 * on every call.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Hunting.Patches;
using UnityEngine;
using static Hunting.Plugin;

namespace Hunting.Utils;

public static class Helper
{
    /// <summary>
    /// Cuts toward zero instead of rounding: 3.14159 with 2 digits gives 314.159, truncated to 314,
    /// then divided back to 3.14; -1.239 gives -1.23.
    /// </summary>
    public static float tFloat(this float value, int digits)
    {
        double mult = Math.Pow(10.0, digits);
        double truncated = Math.Truncate(mult * value) / mult;
        return (float)truncated;
    }
    
    /// <summary>
    /// Caches keyed by prey name; entries are only added, never removed.
    /// </summary>
    public static readonly IDictionary<string, Sprite> _Tier1Icons = new Dictionary<string, Sprite>();
    public static readonly IDictionary<string, Sprite> _Tier2Icons = new Dictionary<string, Sprite>();
    public static readonly IDictionary<string, Sprite> _Tier3Icons = new Dictionary<string, Sprite>();
    public static readonly IDictionary<string, Sprite> _Tier4Icons = new Dictionary<string, Sprite>();
    public static readonly IDictionary<string, Sprite> _Tier5Icons = new Dictionary<string, Sprite>();
    public static readonly IDictionary<string, Sprite> _Tier6Icons = new Dictionary<string, Sprite>();
    public static readonly IDictionary<string, Sprite> _Tier7Icons = new Dictionary<string, Sprite>();
    public static readonly IDictionary<string, Sprite> _Tier8Icons = new Dictionary<string, Sprite>();

    /// <summary>
    /// The track string is compiled as a pattern, not a literal, so regex metacharacters in a
    /// sprite key change what matches; for example, the key "boar" matches any prey name containing
    /// Boar in any case. Returns the matched text, or an empty string when there is no match.
    /// </summary>
    private static string TrackPrey(string prey, string track)
    {
        Regex reg = new(track, RegexOptions.IgnoreCase);

        Match match = reg.Match(prey);
        return !match.Success ? "" : match.Value;
    }

    public static void GetTier1PinIcons(string prey)
    {
        if (_Tier1Icons.ContainsKey(prey)) return; // Icon already exists
        // Keys are tried in the dictionary's enumeration order, and the loop stops at the first
        // match, so if several keys match, which sprite is cached depends on that order.
        foreach (string? key in ObjectDBPatch._SpritesDictTier1.Keys)
        {
            if (TrackPrey(prey, key) != "")
            {
                _Tier1Icons.Add(prey, ObjectDBPatch._SpritesDictTier1[key]);
                break;
            }
        }
    }

    public static void GetTier2PinIcons(string prey)
    {
        if (_Tier2Icons.ContainsKey(prey)) return; // Icon already exists
        foreach (string? key in ObjectDBPatch._SpritesDictTier2.Keys)
        {
            if (TrackPrey(prey, key) != "")
            {
                _Tier2Icons.Add(prey, ObjectDBPatch._SpritesDictTier2[key]);
                break;
            }
        }
    }
    
    public static void GetTier3PinIcons(string prey)
    {
        if (_Tier3Icons.ContainsKey(prey)) return; // Icon already exists
        foreach (string? key in ObjectDBPatch._SpritesDictTier3.Keys)
        {
            if (TrackPrey(prey, key) != "")
            {
                _Tier3Icons.Add(prey, ObjectDBPatch._SpritesDictTier3[key]);
                break;
            }
        }
    }
    
    public static void GetTier4PinIcons(string prey)
    {
        if (_Tier4Icons.ContainsKey(prey)) return; // Icon already exists
        foreach (string? key in ObjectDBPatch._SpritesDictTier4.Keys)
        {
            if (TrackPrey(prey, key) != "")
            {
                _Tier4Icons.Add(prey, ObjectDBPatch._SpritesDictTier4[key]);
                break;
            }
        }
    }
    
    public static void GetTier5PinIcons(string prey)
    {
        if (_Tier5Icons.ContainsKey(prey)) return; // Icon already exists
        foreach (string? key in ObjectDBPatch._SpritesDictTier5.Keys)
        {
            if (TrackPrey(prey, key) != "")
            {
                _Tier5Icons.Add(prey, ObjectDBPatch._SpritesDictTier5[key]);
                break;
            }
        }
    }
    
    public static void GetTier6PinIcons(string prey)
    {
        if (_Tier6Icons.ContainsKey(prey)) return; // Icon already exists
        foreach (string? key in ObjectDBPatch._SpritesDictTier6.Keys)
        {
            if (TrackPrey(prey, key) != "")
            {
                _Tier6Icons.Add(prey, ObjectDBPatch._SpritesDictTier6[key]);
                break;
            }
        }
    }
    
    public static void GetTier7PinIcons(string prey)
    {
        if (_Tier7Icons.ContainsKey(prey)) return; // Icon already exists
        foreach (string? key in ObjectDBPatch._SpritesDictTier7.Keys)
        {
            if (TrackPrey(prey, key) != "")
            {
                _Tier7Icons.Add(prey, ObjectDBPatch._SpritesDictTier7[key]);
                break;
            }
        }
    }
    
    public static void GetTier8PinIcons(string prey)
    {
        if (_Tier8Icons.ContainsKey(prey)) return; // Icon already exists
        foreach (string? key in ObjectDBPatch._SpritesDictTier8.Keys)
        {
            if (TrackPrey(prey, key) != "")
            {
                _Tier8Icons.Add(prey, ObjectDBPatch._SpritesDictTier8[key]);
                break;
            }
        }
    }
}
