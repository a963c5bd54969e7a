// Plain stand-in for Valheim's prefab registries (ZNetScene, ObjectDB) and its stable string hash.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class StringExtensionMethods
{
    /// <summary>A hash that stays the same across runs (FNV-1a over the characters).</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int hash = (int)2166136261;
            foreach (char c in str)
                hash = (hash ^ c) * 16777619;
            return hash;
        }
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance = null!;

    public List<GameObject> m_prefabs = new();

    private void Awake() => instance = this;

    public GameObject? GetPrefab(int hash) => m_prefabs.Find(prefab => prefab.name.GetStableHashCode() == hash);
}

public class ObjectDB : MonoBehaviour
{
    public List<GameObject> m_items = new();
    private readonly Dictionary<int, GameObject> m_itemByHash = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateItemHashes()
    {
        m_itemByHash.Clear();
        foreach (GameObject item in m_items)
            m_itemByHash[item.name.GetStableHashCode()] = item;
    }

    public GameObject? GetItemPrefab(int hash) => m_itemByHash.GetValueOrDefault(hash);
}
