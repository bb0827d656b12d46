// Stand-in for the maker's library Zen.Lib (namespace Zen.Lib.Config), written here from its callers in src/:
// settings defined on the mod's config file, and lists of "Key:Value" entries.
// The synced flag (server-synced settings) has no server to sync with here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using Jotunn.Configs;
using Zen.Lib;

namespace Zen.Lib.Config;

public static class Config
{
    internal static ConfigFile File;

    public static ConfigEntry<T> Define<T>(bool synced, string section, string key, T defaultValue, string description) =>
        Define(synced, section, key, defaultValue, null, description);

    public static ConfigEntry<T> Define<T>(bool synced, string section, string key, T defaultValue, AcceptableValueBase acceptableValues, string description) =>
        File.Bind(section, key, defaultValue, new ConfigDescription(description, acceptableValues));

    public static AcceptableValueRange<T> AcceptRange<T>(T min, T max) where T : IComparable => new(min, max);
}

[TypeConverter(typeof(StringListConverter))]
public class StringList : List<string>
{
    private static readonly ManualLogSource Log = new("Zen.Lib");

    public Dictionary<string, string> ToDictionary(char separator = ':')
    {
        var entries = new Dictionary<string, string>();
        foreach (var parts in this.Select(entry => entry.Split(separator, 2, StringSplitOptions.TrimEntries)))
            entries[parts[0]] = parts.ElementAtOrDefault(1) ?? "";
        return entries;
    }

    public RequirementConfig[] ToRequirementConfigs(char separator) =>
        ToDictionary(separator).Select(p => new RequirementConfig(p.Key, int.TryParse(p.Value, out var amount) ? amount : 1)).ToArray();

    // Each material must be a known item; one that is not is logged and left out
    public Piece.Requirement[] ToRequirements(char separator)
    {
        var requirements = new List<Piece.Requirement>();
        foreach (var config in ToRequirementConfigs(separator))
        {
            var item = GlobalStatic.GetPrefab<ItemDrop>(config.Item);
            if (item) requirements.Add(new Piece.Requirement { m_resItem = item, m_amount = config.Amount });
            else Log.Log(LogLevel.Warning, $"Unknown item in materials: {config.Item}");
        }
        return requirements.ToArray();
    }
}

internal class StringListConverter : TypeConverter
{
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        var list = new StringList();
        list.AddRange(((string)value).Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries));
        return list;
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) =>
        string.Join(", ", (StringList)value);
}
