// Plain stand-in for BepInEx's configuration, with a working settings file: "[Section]" headers,
// "## description" lines and "Key = Value" lines, read back typed for strings, numbers and enums.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration;

public record ConfigDefinition(string Section, string Key);

public class ConfigDescription(string description, AcceptableValueBase? acceptableValues = null, params object[] tags)
{
    public string Description { get; } = description;
    public AcceptableValueBase? AcceptableValues { get; } = acceptableValues;
    public object[] Tags { get; } = tags;
}

public abstract class AcceptableValueBase
{
    public abstract object Clamp(object value);
}

public class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
{
    public T MinValue { get; } = minValue;
    public T MaxValue { get; } = maxValue;

    public override object Clamp(object value) =>
        MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
}

public abstract class ConfigEntryBase(ConfigDefinition definition, Type settingType, ConfigDescription description)
{
    public ConfigDefinition Definition { get; } = definition;
    public Type SettingType { get; } = settingType;
    public ConfigDescription Description { get; } = description;
    public abstract object BoxedValue { get; set; }
}

public class ConfigEntry<T>(ConfigDefinition definition, T defaultValue, ConfigDescription description)
    : ConfigEntryBase(definition, typeof(T), description)
{
    private T _value = defaultValue;

    /// <summary>Fires when Value changes, whether set in code or read back by Reload.</summary>
    public event EventHandler? SettingChanged;

    /// <summary>Clamped to the description's acceptable values.</summary>
    public T Value
    {
        get => _value;
        set
        {
            if (Description.AcceptableValues != null)
                value = (T)Description.AcceptableValues.Clamp(value!);
            if (EqualityComparer<T>.Default.Equals(_value, value)) return;
            _value = value;
            SettingChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public override object BoxedValue
    {
        get => Value!;
        set => Value = (T)value;
    }
}

public static class TomlTypeConverter
{
    public static string ConvertToString(object value, Type valueType) =>
        Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";

    public static object ConvertToValue(string value, Type valueType) =>
        valueType.IsEnum ? Enum.Parse(valueType, value, true) : Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
}

public class ConfigFile
{
    private readonly List<ConfigEntryBase> _entries = new();
    // The values the file held when it was last read, for entries bound later.
    private Dictionary<ConfigDefinition, string> _fileValues;

    public ConfigFile(string configPath)
    {
        ConfigFilePath = configPath;
        _fileValues = File.Exists(configPath) ? Read() : new();
    }

    public string ConfigFilePath { get; }

    /// <summary>Takes the file's value where it holds one, else the default, and saves the file.</summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
    {
        ConfigEntry<T> entry = new(new ConfigDefinition(section, key), defaultValue, configDescription);
        if (_fileValues.TryGetValue(entry.Definition, out string? text))
            entry.BoxedValue = TomlTypeConverter.ConvertToValue(text, typeof(T));
        // Binding a section and key that is already bound adds a second entry here. BepInEx
        // instead returns the entry already bound.
        _entries.Add(entry);
        // This stub saves on every Bind. BepInEx saves there only while SaveOnConfigSet is on.
        Save();
        return entry;
    }

    /// <summary>
    /// Reads the file again and sets each bound entry to its value there. A line or value that
    /// cannot be read throws before any entry is changed.
    /// </summary>
    public void Reload()
    {
        Dictionary<ConfigDefinition, string> fileValues = Read();
        // A value that fails to convert throws here. BepInEx logs a warning and keeps the entry's
        // current value.
        var values = _entries.Where(entry => fileValues.ContainsKey(entry.Definition))
            .Select(entry => (entry, value: TomlTypeConverter.ConvertToValue(fileValues[entry.Definition], entry.SettingType)))
            .ToList();
        _fileValues = fileValues;
        foreach (var (entry, value) in values)
            entry.BoxedValue = value;
    }

    public void Save()
    {
        StringBuilder text = new();
        foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(entry => entry.Definition.Section))
        {
            text.Append('[').Append(section.Key).AppendLine("]").AppendLine();
            foreach (ConfigEntryBase entry in section)
            {
                foreach (string line in entry.Description.Description.Split('\n'))
                    text.Append("## ").AppendLine(line);
                text.Append(entry.Definition.Key).Append(" = ")
                    .AppendLine(TomlTypeConverter.ConvertToString(entry.BoxedValue, entry.SettingType)).AppendLine();
            }
        }
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath))!);
        File.WriteAllText(ConfigFilePath, text.ToString());
    }

    private Dictionary<ConfigDefinition, string> Read()
    {
        Dictionary<ConfigDefinition, string> values = new();
        string section = "";
        foreach (string line in File.ReadAllLines(ConfigFilePath).Select(line => line.Trim()))
        {
            if (line.Length == 0 || line.StartsWith('#')) continue;
            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                section = line[1..^1];
                continue;
            }
            int equals = line.IndexOf('=');
            // A line without '=' throws in this stub. BepInEx's reader skips such lines.
            if (equals < 0)
                throw new FormatException($"{ConfigFilePath}: \"{line}\" is not a [Section] or a Key = Value line");
            values[new ConfigDefinition(section, line[..equals].Trim())] = line[(equals + 1)..].Trim();
        }
        return values;
    }
}
