// Plain stand-in for BepInEx's Chainloader: it loads the plug-ins of one assembly, as the game's
// BepInEx does at start.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx.Bootstrap;

public static class Chainloader
{
    /// <summary>Starts the main thread helper and each [BepInPlugin] class of the assembly on its own GameObject.</summary>
    public static List<BaseUnityPlugin> LoadPlugins(Assembly assembly)
    {
        new GameObject("BepInEx_ThreadingHelper").AddComponent<ThreadingHelper>();
        return assembly.GetTypes()
            .Where(type => type.IsSubclassOf(typeof(BaseUnityPlugin)) && type.GetCustomAttribute<BepInPlugin>() != null)
            .Select(type => (BaseUnityPlugin)new GameObject(type.FullName!).AddComponent(type))
            .ToList();
    }
}
