// Stand-in for Jotunn's item and recipe settings (Jotunn.Configs), with the crafting stations by name.
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace Jotunn.Configs;

public class ItemConfig
{
    public string Name, Description, CraftingStation;
    public int MinStationLevel = 1, StackSize = 1;
    public float Weight = 1;
    public RequirementConfig[] Requirements = [];
    public Sprite[] Icons;
}

public class RequirementConfig(string item, int amount)
{
    public string Item { get; } = item;
    public int Amount { get; } = amount;
}

public static class CraftingStations
{
    // The names a setting offers, and the game's prefab name of each
    private static readonly Dictionary<string, string> Stations = new()
    {
        ["None"] = "", ["Workbench"] = "piece_workbench", ["Forge"] = "forge", ["Stonecutter"] = "piece_stonecutter",
        ["Cauldron"] = "piece_cauldron", ["ArtisanTable"] = "piece_artisanstation", ["BlackForge"] = "blackforge",
        ["GaldrTable"] = "piece_magetable",
    };

    public static AcceptableValueList<string> GetAcceptableValueList() => new(Stations.Keys.ToArray());
    public static string GetInternalName(string name) => Stations.GetValueOrDefault(name, name);
}
