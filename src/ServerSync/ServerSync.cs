using System.Reflection.Emit;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using HarmonyLib.Tools;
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
