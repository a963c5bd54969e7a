// Plain stand-in for the BepInEx 5 plug-in loader: plug-in metadata, the config folder, the main
// thread helper.
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin(string GUID, string Name, string Version) : Attribute
{
    public string GUID { get; } = GUID;
    public string Name { get; } = Name;
    public string Version { get; } = Version;
}

public abstract class BaseUnityPlugin : MonoBehaviour
{
    protected BaseUnityPlugin() =>
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, GetType().GetCustomAttribute<BepInPlugin>()!.GUID + ".cfg"));

    public ConfigFile Config { get; }
}

public static class Paths
{
    /// <summary>Set by the host before it loads plug-ins.</summary>
    public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
}

/// <summary>Work handed to SynchronizingObject from any thread runs on the main thread at the next frame.</summary>
public class ThreadingHelper : MonoBehaviour
{
    private static readonly ConcurrentQueue<Action> s_queue = new();

    public static ISynchronizeInvoke SynchronizingObject { get; } = new Invoker();

    private void Update()
    {
        while (s_queue.TryDequeue(out Action? action))
            action();
    }

    private sealed class Invoker : ISynchronizeInvoke
    {
        public bool InvokeRequired => true;

        public IAsyncResult BeginInvoke(Delegate method, object?[]? args)
        {
            s_queue.Enqueue(() => method.DynamicInvoke(args));
            return Task.CompletedTask;
        }

        public object? EndInvoke(IAsyncResult result) => null;

        public object? Invoke(Delegate method, object?[]? args) => method.DynamicInvoke(args);
    }
}
