/*
 * Declares every setting of the mod as a static ConfigEntry and registers all of them in the
 * static constructor through Config.Define, under the Appearance, Behavior, Crafting, Death Pins
 * and Compatibility sections. Many appearance and behavior settings are NavTool flag values rather
 * than plain switches, so each can be on for the compass, the sunstone, both or neither.
 * AllowForItem turns such a value into a yes or no for the item in use. The crafting entries feed
 * CompassItem, which builds the two items and their recipes from them and reads the station, level
 * and materials again inside its sync actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using UnityEngine;
using Zen.Lib.Config;

namespace ZenCompass;

internal static class Configs
{
    /// <summary>
    /// Flags enum: values combine bitwise, so Compass | Sunstone is 3 and means both items, while
    /// None (0) turns the feature off for both.
    /// </summary>
    [Flags]
    public enum NavTool { None = 0, Compass = 1, Sunstone = 2 }
    public static bool IsNone(this NavTool self) => self == NavTool.None;
    /// <summary>
    /// Tests the bit rather than equality, so a value of 3 passes both AllowCompass and
    /// AllowSunstone, while 2 passes only AllowSunstone.
    /// </summary>
    public static bool AllowCompass(this NavTool self) => (self & NavTool.Compass) == NavTool.Compass;
    public static bool AllowSunstone(this NavTool self) => (self & NavTool.Sunstone) == NavTool.Sunstone;
    /// <summary>
    /// With CraftToUse off there is no item to tell apart, so the Compass bit alone decides and
    /// item is never looked at. With it on, the compass uses the Compass bit and any other item,
    /// the sunstone included, uses the Sunstone bit. Example: Rotating defaults to Sunstone (2);
    /// for the compass (2 &amp; 1) == 1 is false, so it stays fixed, while for the sunstone (2
    /// &amp; 2) == 2 is true.
    /// </summary>
    public static bool AllowForItem(this NavTool self, ItemDrop.ItemData item) => !CraftToUse.Value ? AllowCompass(self) : !item.IsCompass() ? AllowSunstone(self) : AllowCompass(self);

    // Appearance
    public static readonly ConfigEntry<float> DisplayScale;
    public static readonly ConfigEntry<bool> ShowNorthArrow;
    public static readonly ConfigEntry<NavTool> ShowCameraDir;
    public static readonly ConfigEntry<NavTool> ShowHeading;
    public static readonly ConfigEntry<NavTool> Rotating;
    public static readonly ConfigEntry<NavTool> RotatingSunRingIsTime;
    public static readonly ConfigEntry<NavTool> TrackSun;
    public static readonly ConfigEntry<NavTool> TrackWind;

    /// <summary>
    /// Read by the death patch in CompassItem: Tombstone leaves navigation items in the inventory
    /// to drop as usual, Keep takes them out before death and adds them back afterwards, and
    /// Destroy takes them out and never returns them.
    /// </summary>
    internal enum DeathRule { Tombstone, Keep, Destroy }

    // Behavior
    public static readonly ConfigEntry<bool> ShrinkWhenEmpty;
    public static readonly ConfigEntry<int> RadarRangePercent;
    public static readonly ConfigEntry<bool> AllowInDungeon;
    /// <summary>
    /// Each entry is a Biome:Weather pair; the default makes a mountain blizzard a malfunction in
    /// every biome, any weather in DeepNorth, and either thunderstorm weather in AshLands.
    /// </summary>
    public static readonly ConfigEntry<StringList> MalfunctionConditions;
    public static readonly ConfigEntry<float> MalfunctionTransitionDelay;
    public static readonly ConfigEntry<NavTool> TrackSunAtNight;
    public static readonly ConfigEntry<NavTool> TrackSunInDarkEnv;
    public static readonly ConfigEntry<NavTool> MalfunctionEnabled;

    //Crafting
    public static readonly ConfigEntry<bool> CraftToUse;
    public static readonly ConfigEntry<bool> EquipToUse;

    public static readonly ConfigEntry<bool> CraftingEnabledCompass;
    public static readonly ConfigEntry<string> CraftingStationCompass;
    public static readonly ConfigEntry<int> CraftingStationLevelCompass;
    public static readonly ConfigEntry<StringList> CraftingMaterialsCompass;

    public static readonly ConfigEntry<bool> CraftingEnabledSunstone;
    public static readonly ConfigEntry<string> CraftingStationSunstone;
    public static readonly ConfigEntry<int> CraftingStationLevelSunstone;
    public static readonly ConfigEntry<StringList> CraftingMaterialsSunstone;

    public static readonly ConfigEntry<DeathRule> PlayerDeath;

    public static readonly ConfigEntry<bool> AutoRemoveDeathPin;
    public static readonly ConfigEntry<KeyCode> ForceRemoveDeathPinKey;

    // Compatibility
    public static readonly ConfigEntry<bool> RepositionStatusEffects;
    public static readonly ConfigEntry<bool> RepositionShipPowerIndicator;

    /// <summary>
    /// Some descriptions cite another entry's Definition.Key, so Rotating,
    /// MalfunctionTransitionDelay, TrackSunInDarkEnv and CraftToUse must be defined before the
    /// entries that cite them; moving those calls later would read a still-null field and make the
    /// static constructor throw.
    /// </summary>
    static Configs()
    {
        //
        // Visual Configs
        //
        DisplayScale = Config.Define(false, "Appearance", "Display Scale", 1f, Config.AcceptRange(0.5f, 2f),
            "Adjust the display scale of the compass. It has two display modes: Small and Large.\r\n" +
            "It will be small while there are no pins on the radar and large when there are pins.\r\n" +
            "Set your scale preference with both scenarios in mind.\r\n" +
            "Also this compounds with the vanilla GUI scaling options found in the Settings.");

        // Unlike most appearance settings this defaults to the compass only, so the sunstone shows
        // no heading arrow unless the Sunstone bit is added.
        ShowHeading = Config.Define(true, "Appearance", "Show Heading", NavTool.Compass,
            "Show the player's facing direction (gear-arrow).");

        ShowNorthArrow = Config.Define(true, "Appearance", "Show North Arrow", true,
            "Show the north/south arrow on the compass.");

        ShowCameraDir = Config.Define(true, "Appearance", "Show Camera Direction", NavTool.Compass | NavTool.Sunstone,
            "Show the camera's looking direction.");

        TrackSun = Config.Define(true, "Appearance", "Track Sun", NavTool.Compass | NavTool.Sunstone,
            "Track the sun with an indicator icon along the outer ring.\r\n" +
            "The sun moves from east to west through the southern sky.");

        TrackWind = Config.Define(true, "Appearance", "Track Wind", NavTool.Compass | NavTool.Sunstone,
            "Track the wind direction with an indicator on the outer ring.");

        Rotating = Config.Define(true, "Appearance", "Rotating", NavTool.Sunstone,
            "Oriented such that up is always the direction you are looking.\r\n[Disabling this on the sunstone makes the sunstone behave like a compass since it's locked to the north/south orientaiton.\r\n" +
            $"This option is only here for completeness, it is not recommended to disable it for sunstone]");

        // Defaults to the compass only, which does not rotate under the default Rotating value, so
        // with defaults this has no visible effect until the compass also gets the Rotating flag.
        RotatingSunRingIsTime = Config.Define(true, "Appearance", "Rotating - Sun Ring Is Time", NavTool.Compass,
            $"The sun ring moves idependently along the outer ring, ignoring axis rotation. Right is sunrise, left is sunset.\r\n" +
            $"[This option has no effect if {Rotating.Definition.Key} is disabled]");

        //
        // Behavioral Configs
        //

        ShrinkWhenEmpty = Config.Define(false, "Behavior", "Shrink When Empty", true,
            "Auto shrink the radar when there are no pins nearby.");

        // AcceptRange holds the value between 0 and 300; with 100 as the normal range, 150 scans
        // half as far again.
        RadarRangePercent = Config.Define(true, "Behavior", "Radar Range Percent", 100, Config.AcceptRange(0, 300),
            "How far to scan for pins, as percentage.  Set to 0 to disable the radar function.");

        AllowInDungeon = Config.Define(true, "Behavior", "Allow In Dungeon", false, "Can be used inside dungeons.");

        // Feeds the help text only: every Heightmap.Biome value except None is joined into one
        // string, so the list follows the game's enum without edits here.
        var biomeNames = typeof(Heightmap.Biome).GetEnumValues().Cast<Heightmap.Biome>().Except(new[]{Heightmap.Biome.None}).ToList().Join();
        MalfunctionConditions = Config.Define(true, "Behavior", "Malfunction Conditions", new StringList
        {
            "All:" + GameConstants.Weather.MountainBlizzard,
            $"{Heightmap.Biome.DeepNorth}:All",
            $"{Heightmap.Biome.AshLands}:{GameConstants.Weather.ThunderStorm}|{GameConstants.Weather.ClearThunderStorm}",
        }, $"List of Biome:Weather conditions that cause the compass to malfunction.\r\n" +
           "Leave blank to disable the malfunction conditions.\r\n" +
           $"Use the keyword 'All' to apply to all biomes or weathers.\r\n" +
           $"Only one biome per entry, but a given biome can have multiple weathers.\r\n" +
           $"Use | to separate multiple weathers, example:\r\n" +
           $"Biome:Weather1|Weather2|Weather3|...\r\n" +
           $"Possible biomes: [{biomeNames}]\r\n" +
           $"Possible weather: https://valheim.fandom.com/wiki/Environment#Weather");

        MalfunctionTransitionDelay = Config.Define(true, "Behavior", "Malfunction Transition Delay", 15f, Config.AcceptRange(0f, 60f),
                "How many seconds to wait before transitioning to/from malfunction state once a condition is met.\r\n" +
                "Set to 0 to for instant change.\r\n" +
                "When entering a biome or a weather condition it can be helpful to wait a few seconds before malfunctioning\r\n" +
                "That way the environment can fully transition before the compass gives out. \r\n" +
                "Also it helps when on a biome line so it doesn't keep switching between malfunction and normal states.");

        MalfunctionEnabled = Config.Define(true, "Behavior", "Malfunction", NavTool.Compass | NavTool.Sunstone,
            $"Malfunctions can happen in certain environmental conditions.\r\n[Changing this config value will not " +
            $"update instantly. {MalfunctionTransitionDelay.Definition.Key} time must expire first]");

        TrackSunInDarkEnv = Config.Define(true, "Behavior", "Track Sun In Dark Env", NavTool.Compass | NavTool.Sunstone,
            "Sun position is tracked in dark environments such as poor weather or foggy atmosphere. ");

        // Defaults to the compass only, so at night the sunstone loses the sun even though
        // TrackSunInDarkEnv lets it track through poor weather.
        TrackSunAtNight = Config.Define(true, "Behavior", "Track Sun At Night", NavTool.Compass,
            $"The sun position is tracked at night.\r\n" +
            $"[This overrides {TrackSunInDarkEnv.Definition.Key}: Even if you can track the sun in poor weather, you can't track it at night.]");

        //
        //  Crafting configs
        //

        CraftToUse = Config.Define(true, "Crafting", "Craft To Use", true,
            "The item must be in your inventory before it can be used.\r\n" +
            "[Disable to make the compass always available; no crafting required]");

        // Has effect only together with CraftToUse: CompassItem.SetPrefabItemType makes both items
        // equippable Utility items with a 1 second equip time when both are true, and plain Misc
        // items otherwise. FindNavItem also reads it to prefer an equipped item.
        EquipToUse = Config.Define(true, "Crafting", "Equip To Use", true,
            $"The item must be equipped before it can be used.\r\n" +
            $"[{CraftToUse.Definition.Key} must be true for this to have any effect]\r\n" +
            $"[logout required for changes to take effect]");

        // Together with CraftToUse, this decides in CompassItem's sync action whether the compass
        // recipe is added or removed; the item itself is registered in either case.
        CraftingEnabledCompass = Config.Define(true, "Crafting", "Item Compass - Enabled", true,
            "The compass provides cardinal directions in the day or night. \r\n" +
            "Additionally it can be used to tell the time of day and track wind direction.\r\n" +
            "[restart required for changes to take effect]");

        // The value must be one of Jotunn's crafting station names; CompassItem puts it in the
        // item config and later resolves it through PrefabManager.GetCraftingStation.
        CraftingStationCompass = Config.Define(true, "Crafting", "Item Compass - Station", "ArtisanTable", CraftingStations.GetAcceptableValueList(),
            "The station required to craft the compass.\r\n" +
            "NOTE: For an easier game you can change this to a level 5 Workbench\r\n" +
            "Thereby requiring Obsidian from the mountains, but no need to kill the Dragon or Bonemass.\r\n" +
            "The idea is to pair this mod with ZenMap and experience the first portion of the game with no compass.\r\n" +
            "[restart required for changes to take effect]");

        CraftingStationLevelCompass = Config.Define(true, "Crafting", "Item Compass - Station Level", 1, Config.AcceptRange(1, 5),
            "The station level required to craft the compass.\r\n" +
            "Note: The Sunstone is available at an earlier stage of progression.\r\n" +
            "[restart required for changes to take effect]");

        // Each entry is Prefab:Amount, split on ':' by the requirement helpers in CompassItem. The
        // first entry names the sunstone prefab (CompassItem.PrefabNameSunstone), so by default
        // crafting a compass uses up one sunstone.
        CraftingMaterialsCompass = Config.Define(true, "Crafting", "Item Compass - Materials", new StringList
            {
                "ZenSunstone:1",
                "FineWood:4",
                "Crystal:2",
                "IronNails:1",
            },
            "The materials required to craft the compass, an advanced navigation aid.\r\n" +
            "The idea is to pair this mod with ZenMap and experience the first portion of the game with no compass.\r\n" +
            "For an easier game: \r\n" +
            "- Adjust the crafting station requirements.\r\n" +
            "- Change the Iron Nail requirement to a Bronze Nail.\r\n" +
            "- Remove the Crystal requirement and change it to BoneFragments:4\r\n" +
            "[restart required for changes to take effect]");

        CraftingEnabledSunstone = Config.Define(true, "Crafting", "Item Sunstone - Enabled", true,
            "A basic navigation aid. The Sunstone allows you to track the sun's position.\r\n" +
            "[restart required for changes to take effect]");

        CraftingStationSunstone = Config.Define(true, "Crafting", "Item Sunstone - Station", "Stonecutter", CraftingStations.GetAcceptableValueList(),
            "The station required to craft the sunstone.\r\n" +
            "[restart required for changes to take effect]");

        CraftingStationLevelSunstone = Config.Define(true, "Crafting", "Item Sunstone - Station Level", 1, Config.AcceptRange(1, 5),
            "The station level required to craft the sunstone.\r\n" +
            "[restart required for changes to take effect]");

        // Same Prefab:Amount format as the compass list.
        CraftingMaterialsSunstone = Config.Define(true, "Crafting", "Item Sunstone - Materials", new StringList
            {
                "Ruby:1",
            },
            "The materials required to craft the sunstone.\r\n" +
            "[restart required for changes to take effect]");

        // The default, Tombstone, is the rule on which CompassItem's death prefix returns at once
        // and leaves the inventory untouched.
        PlayerDeath = Config.Define(true, "Crafting", "Player Death", DeathRule.Tombstone,
            $"What happens to the crafted item when the player dies?");

        //
        //  Terrain Death Pin Settings
        //
        AutoRemoveDeathPin = Config.Define(
            true,
            "Death Pins",
            "Auto Remove Death Pin",
            true,
            "Death pins will be automatically removed from the map & compass after looting the tombstone"
        );

        // Read by DeathPinPatch.CheckForceRemoveButtonPress, which removes a death pin within 5
        // units of the local player when this key goes down. The removal still goes through
        // RemoveDeathPinAt, so it does nothing while AutoRemoveDeathPin is off.
        ForceRemoveDeathPinKey = Config.Define(
            false,
            "Death Pins",
            "Key - Force Remove Death Pin",
            KeyCode.Delete,
            "Normally you don't need this key. However, if you were away and someone looted your tombstone\r\n" +
            "while your character was not there then it is possible that your Death Pin would persist even\r\n" +
            "though the tombstone was gone. In that scenario you can stand near your pin and press this key\r\n" +
            "to manually cleanup your map & compass.\r\n" +
            "NOTE: The ZenMap mod automatically tracks and removes death pins reliably 100% of the time\r\n" +
            "even if you are far away or offline and someone else loots your tombstone it will still work."
        );

        RepositionStatusEffects = Config.Define(true, "Compatibility", "Resposition Status Effects", true,
            $"Reposition the Status Effect icons to make room for the compass.\r\nDisable this for compatibility with other mods which reposition the Status Effects.");

        RepositionShipPowerIndicator = Config.Define(true, "Compatibility", "Reposition Ship Power Indicator", true,
            $"Reposition ship power indicator HUD element (sails / rudder power)\r\nThis mod will by default position it just to the right of the wheel for easy viewing" +
            $"\r\nDisable this for compatibility with other mods which reposition the ship power HUD element");
    }
}
