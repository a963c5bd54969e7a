using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using JetBrains.Annotations;

namespace ServerSync;

[PublicAPI]
internal abstract class OwnConfigEntryBase
{
	public abstract ConfigEntryBase BaseConfig { get; }
	/// <summary>
	/// Entries are synchronized by default.
	/// </summary>
	public bool SynchronizedConfig = true;

	/// <summary>
	/// A non-null value marks that a synced value is in effect and this field holds the local one.
	/// </summary>
	public object LocalBaseValue;
}

[PublicAPI]
internal class SyncedConfigEntry<T> : OwnConfigEntryBase
{
	public readonly ConfigEntry<T> SourceConfig;

	public override ConfigEntryBase BaseConfig => SourceConfig;

	public SyncedConfigEntry(ConfigEntry<T> sourceConfig)
	{
		SourceConfig = sourceConfig;
	}

	public T Value
	{
		get => SourceConfig.Value;
		set => SourceConfig.Value = value;
	}

	/// <summary>
	/// Writes straight to the config when nothing overrides it. Otherwise it only updates the
	/// stored local value, so the active value stays as it is.
	/// </summary>
	public void AssignLocalValue(T value)
	{
		if (LocalBaseValue == null)
		{
			Value = value;
		}
		else
		{
			LocalBaseValue = value;
		}
	}
}

/// <summary>
/// Keeps a mod's synced entries the same on the server and its clients. The server sends every
/// synced value, the lock's state and its versions to each client that connects, and again when a
/// synced entry changes. A client shows the server's values while connected and keeps its own in
/// LocalBaseValue until it leaves.
/// </summary>
[PublicAPI]
internal class ConfigSync
{
	private static readonly HashSet<ConfigSync> configSyncs = new();
	private static readonly ManualLogSource log = BepInEx.Logging.Logger.CreateLogSource("ServerSync");

	public readonly string Name;
	public string? DisplayName;
	public string? CurrentVersion;
	public string? MinimumRequiredVersion;

	private readonly List<OwnConfigEntryBase> allConfigs = new();
	private OwnConfigEntryBase? lockedConfig;
	/// <summary>
	/// On a client, the server's value of each entry it synced, and whether the server is locked.
	/// </summary>
	private readonly Dictionary<OwnConfigEntryBase, object> serverValues = new();
	private bool serverLocked;
	/// <summary>
	/// Set while this class itself writes values, so those writes are not taken for local edits.
	/// </summary>
	private bool writingValues;

	public ConfigSync(string name)
	{
		Name = name;
		configSyncs.Add(this);
	}

	private string RpcName => Name + " ConfigSync";

	public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
	{
		SyncedConfigEntry<T> syncedEntry = new(configEntry);
		allConfigs.Add(syncedEntry);
		configEntry.SettingChanged += (_, _) => OnSettingChanged(syncedEntry);
		return syncedEntry;
	}

	/// <summary>
	/// While this entry is on (non-zero) on the server, clients cannot change synced entries.
	/// </summary>
	public void AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig) where T : IConvertible
	{
		lockedConfig = allConfigs.FirstOrDefault(entry => entry.BaseConfig == lockingConfig) ?? AddConfigEntry(lockingConfig);
	}

	/// <summary>
	/// A server sends the change to its clients. On a client, an edit of an entry the server synced
	/// becomes its local value, and takes effect only while the server is not locked.
	/// </summary>
	private void OnSettingChanged(OwnConfigEntryBase entry)
	{
		if (writingValues || !entry.SynchronizedConfig || !ZNet.instance) return;
		if (ZNet.instance.IsServer())
		{
			ZPackage package = Package();
			foreach (ZNetPeer peer in ZNet.instance.m_peers)
				peer.m_rpc.Invoke(RpcName, package);
			return;
		}
		if (!serverValues.TryGetValue(entry, out object? serverValue)) return;
		entry.LocalBaseValue = entry.BaseConfig.BoxedValue;
		if (serverLocked)
			Write(entry, serverValue);
	}

	private ZPackage Package()
	{
		ZPackage package = new();
		package.Write(CurrentVersion ?? "");
		package.Write(MinimumRequiredVersion ?? "");
		package.Write(lockedConfig != null && Convert.ToInt32(lockedConfig.BaseConfig.BoxedValue) != 0);
		List<OwnConfigEntryBase> synced = allConfigs.Where(entry => entry.SynchronizedConfig).ToList();
		package.Write(synced.Count);
		foreach (OwnConfigEntryBase entry in synced)
		{
			package.Write(entry.BaseConfig.Definition.Section);
			package.Write(entry.BaseConfig.Definition.Key);
			package.Write(TomlTypeConverter.ConvertToString(entry.BaseConfig.BoxedValue, entry.BaseConfig.SettingType));
		}
		return package;
	}

	private void Receive(ZPackage package)
	{
		string serverVersion = package.ReadString();
		string serverMinimumVersion = package.ReadString();
		if (!IsAtLeast(CurrentVersion, serverMinimumVersion) || !IsAtLeast(serverVersion, MinimumRequiredVersion))
		{
			log.LogWarning($"{DisplayName ?? Name}: the server runs version {serverVersion} and needs at least {serverMinimumVersion}; " +
			               $"this client runs {CurrentVersion} and needs at least {MinimumRequiredVersion}. The settings are not synced.");
			return;
		}
		serverLocked = package.ReadBool();
		for (int count = package.ReadInt(); count > 0; --count)
		{
			ConfigDefinition definition = new(package.ReadString(), package.ReadString());
			string value = package.ReadString();
			foreach (OwnConfigEntryBase entry in allConfigs.Where(entry => entry.SynchronizedConfig && entry.BaseConfig.Definition == definition))
			{
				entry.LocalBaseValue ??= entry.BaseConfig.BoxedValue;
				Write(entry, serverValues[entry] = TomlTypeConverter.ConvertToValue(value, entry.BaseConfig.SettingType));
			}
		}
	}

	/// <summary>
	/// Leaving the server: each synced entry takes back its local value.
	/// </summary>
	private void ResetToLocalValues()
	{
		foreach (OwnConfigEntryBase entry in allConfigs.Where(entry => entry.LocalBaseValue != null))
		{
			Write(entry, entry.LocalBaseValue);
			entry.LocalBaseValue = null!;
		}
		serverValues.Clear();
		serverLocked = false;
	}

	private void Write(OwnConfigEntryBase entry, object value)
	{
		writingValues = true;
		try
		{
			entry.BaseConfig.BoxedValue = value;
		}
		finally
		{
			writingValues = false;
		}
	}

	private static bool IsAtLeast(string? version, string? minimumVersion) =>
		string.IsNullOrEmpty(minimumVersion) ||
		(Version.TryParse(version, out Version? parsed) && parsed >= Version.Parse(minimumVersion));

	/// <summary>
	/// Both sides call OnNewConnection: the server sends the peer its values, a client registers
	/// to receive them.
	/// </summary>
	[HarmonyPatch(typeof(ZNet), nameof(ZNet.OnNewConnection))]
	private static class RegisterRpcPatch
	{
		private static void Postfix(ZNet __instance, ZNetPeer peer)
		{
			foreach (ConfigSync configSync in configSyncs)
			{
				if (__instance.IsServer())
					peer.m_rpc.Invoke(configSync.RpcName, configSync.Package());
				else
					peer.m_rpc.Register(configSync.RpcName, (_, package) => configSync.Receive(package));
			}
		}
	}

	[HarmonyPatch(typeof(ZNet), nameof(ZNet.Shutdown))]
	private static class ResetOnShutdownPatch
	{
		private static void Postfix(ZNet __instance)
		{
			if (__instance.IsServer()) return;
			foreach (ConfigSync configSync in configSyncs)
				configSync.ResetToLocalValues();
		}
	}
}
