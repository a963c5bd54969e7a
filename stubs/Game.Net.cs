// Plain stand-in for Valheim's network: ZNet with its peers, ZRpc and ZPackage, ZNetView and ZDO.
// It is in-process: a package that one side sends is kept, and a host hands it to the other side.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public static ZNet instance = null!;

    public bool m_isServer = true;
    public readonly List<ZNetPeer> m_peers = new();

    private void Awake() => instance = this;

    public bool IsServer() => m_isServer;

    /// <summary>This machine's player and one per peer.</summary>
    public int GetNrOfPlayers() => m_peers.Count + 1;

    /// <summary>A connection to a client (on a server) or to the server (on a client) is up.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnNewConnection(ZNetPeer peer) => m_peers.Add(peer);

    /// <summary>Leaves the game: every connection is dropped.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Shutdown() => m_peers.Clear();
}

public class ZNetPeer
{
    public readonly ZRpc m_rpc = new();
}

public class ZRpc
{
    private readonly Dictionary<string, Action<ZRpc, ZPackage>> m_functions = new();
    // What this side sent, kept so that a host can hand it to the other side.
    public readonly List<(string method, ZPackage package)> m_sent = new();

    public void Register(string method, Action<ZRpc, ZPackage> f) => m_functions[method] = f;

    public void Invoke(string method, ZPackage package) => m_sent.Add((method, package));

    /// <summary>The other side's package arrives: the handler registered for it reads a copy.</summary>
    public void Receive(string method, ZPackage package) => m_functions[method](this, new ZPackage(package.GetArray()));
}

public class ZPackage
{
    private readonly MemoryStream m_stream = new();
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage(byte[]? data = null)
    {
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
        if (data == null) return;
        m_stream.Write(data);
        m_stream.Position = 0;
    }

    public void Write(string value) => m_writer.Write(value);
    public void Write(int value) => m_writer.Write(value);
    public void Write(bool value) => m_writer.Write(value);
    public string ReadString() => m_reader.ReadString();
    public int ReadInt() => m_reader.ReadInt32();
    public bool ReadBool() => m_reader.ReadBoolean();
    public byte[] GetArray() => m_stream.ToArray();
}

public class ZNetView : MonoBehaviour
{
    private readonly Dictionary<string, Delegate> m_functions = new();
    private readonly ZDO m_zdo = new();

    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = f;

    /// <summary>Runs the registered RPC here, as if this peer (0) sent it.</summary>
    public void InvokeRPC(string method, params object[] parameters) => m_functions[method].DynamicInvoke([0L, .. parameters]);

    public ZDO GetZDO() => m_zdo;
}

public class ZDO
{
    private readonly Dictionary<string, float> m_floats = new();

    public void Set(string name, float value) => m_floats[name] = value;

    public float GetFloat(string name, float defaultValue = 0f) => m_floats.GetValueOrDefault(name, defaultValue);
}
