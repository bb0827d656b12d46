// Stand-in for BepInEx's configuration: settings bound to a .cfg file that is read at start and written on each change.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration;

public record ConfigDefinition(string Section, string Key);

public class ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
{
    public string Description { get; } = description;
    public AcceptableValueBase AcceptableValues { get; } = acceptableValues;
}

public abstract class AcceptableValueBase
{
    public abstract object Clamp(object value);
    public abstract string ToDescriptionString();
}

public class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
{
    public override object Clamp(object value) =>
        minValue.CompareTo(value) > 0 ? minValue : maxValue.CompareTo(value) < 0 ? maxValue : value;

    public override string ToDescriptionString() => $"# Acceptable value range: From {minValue} to {maxValue}";
}

public class AcceptableValueList<T>(params T[] acceptableValues) : AcceptableValueBase where T : IEquatable<T>
{
    public override object Clamp(object value) => acceptableValues.Contains((T)value) ? value : acceptableValues[0];
    public override string ToDescriptionString() => "# Acceptable values: " + string.Join(", ", acceptableValues);
}

public abstract class ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
{
    public ConfigFile ConfigFile { get; } = configFile;
    public ConfigDefinition Definition { get; } = definition;
    public ConfigDescription Description { get; } = description;
    public abstract object BoxedValue { get; set; }

    /// <summary>
    /// Converts through TypeDescriptor instead of BepInEx's TomlTypeConverter, so a bool is written
    /// as True here, where BepInEx writes true.
    /// </summary>
    public string GetSerializedValue() => TypeDescriptor.GetConverter(settingType).ConvertToInvariantString(BoxedValue);
    /// <summary>
    /// A text that does not convert throws out of this stub, unlike BepInEx, which logs a warning
    /// and keeps the old value.
    /// </summary>
    public void SetSerializedValue(string value) => BoxedValue = TypeDescriptor.GetConverter(settingType).ConvertFromInvariantString(value);

    internal void Write(StringBuilder text)
    {
        foreach (var line in Description.Description.Split('\n')) text.AppendLine("## " + line.TrimEnd('\r'));
        text.AppendLine($"# Setting type: {settingType.Name}");
        text.AppendLine($"# Default value: {TypeDescriptor.GetConverter(settingType).ConvertToInvariantString(defaultValue)}");
        if (Description.AcceptableValues != null) text.AppendLine(Description.AcceptableValues.ToDescriptionString());
        text.AppendLine($"{Definition.Key} = {GetSerializedValue()}").AppendLine();
    }
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    private T _value;
    public event EventHandler SettingChanged;

    internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
        : base(configFile, definition, typeof(T), defaultValue, description) => _value = defaultValue;

    public T Value
    {
        get => _value;
        set
        {
            if (Description.AcceptableValues != null) value = (T)Description.AcceptableValues.Clamp(value);
            if (Equals(_value, value)) return;
            _value = value;
            SettingChanged?.Invoke(this, EventArgs.Empty);
            ConfigFile.OnSettingChanged();
        }
    }

    public override object BoxedValue { get => Value; set => Value = (T)value; }
}

public class ConfigFile
{
    private readonly string _path;
    private readonly Dictionary<ConfigDefinition, string> _fileValues = new();
    private readonly List<ConfigEntryBase> _entries = [];
    public event EventHandler SettingChanged;

    public ConfigFile(string configPath, bool saveOnInit)
    {
        _path = configPath;
        var section = "";
        foreach (var line in (File.Exists(_path) ? File.ReadAllLines(_path) : []).Select(l => l.Trim()))
        {
            if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
            else if (!line.StartsWith('#') && line.Split('=', 2) is [var key, var value])
                _fileValues[new ConfigDefinition(section, key.Trim())] = value.Trim();
        }
        if (saveOnInit) Save();
    }

    /// <summary>
    /// Looks the entry up with Single, so a missing key throws InvalidOperationException here,
    /// where BepInEx's dictionary lookup throws KeyNotFoundException.
    /// </summary>
    public ConfigEntryBase this[ConfigDefinition key] => _entries.Single(e => e.Definition == key);

    // A value in the file wins over the default; one that does not parse leaves the default
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
    {
        // Binding the same section and key twice adds a second entry in this stub, whereas BepInEx
        // returns the entry it already has; the indexer then throws for that key.
        var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, configDescription);
        if (_fileValues.TryGetValue(entry.Definition, out var text))
            try { entry.SetSerializedValue(text); }
            catch (Exception) { /* keep the default */ }
        _entries.Add(entry);
        Save();
        return entry;
    }

    public void Save()
    {
        var text = new StringBuilder();
        foreach (var section in _entries.GroupBy(e => e.Definition.Section))
        {
            text.AppendLine($"[{section.Key}]").AppendLine();
            foreach (var entry in section) entry.Write(text);
        }
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, text.ToString());
    }

    internal void OnSettingChanged()
    {
        SettingChanged?.Invoke(this, EventArgs.Empty);
        Save();
    }
}
