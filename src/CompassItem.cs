using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using JetBrains.Annotations;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using Zen;
using Zen.Lib;
using Zen.Lib.Config;

namespace ZenCompass;

internal static class CompassItem
{
    public const string PrefabNameCompass = "ZenCompass";
    public const string PrefabNameSunstone = "ZenSunstone";

    private static GameObject _prefabCompass;
    private static GameObject _prefabSunstone;

    /// <summary>
    /// Unity's null check also treats a destroyed prefab as missing, so a stale or unresolved cache
    /// is looked up again on the next access.
    /// </summary>
    private static GameObject PrefabCompass => _prefabCompass ? _prefabCompass : _prefabCompass = GlobalStatic.GetPrefab(PrefabNameCompass);
    private static GameObject PrefabSunstone => _prefabSunstone ? _prefabSunstone : _prefabSunstone = GlobalStatic.GetPrefab(PrefabNameSunstone);
    
    public static bool IsCompass(this ItemDrop.ItemData item) => item?.GetPrefab() == PrefabCompass;
    public static bool IsSunstone(this ItemDrop.ItemData item) => item?.GetPrefab() == PrefabSunstone;
    /// <summary>
    /// A null item is never a navigation item, and the prefab is fetched once for both comparisons.
    /// </summary>
    public static bool IsNavItem(this ItemDrop.ItemData item) { if (item == null) return false; var prefab = item.GetPrefab(); return prefab == PrefabCompass || prefab == PrefabSunstone; }

    /// <summary>
    /// Registers both items now and returns one action that reruns each item's config sync in list
    /// order.
    /// </summary>
    internal static Action AddCraftingItems()
    {
        var compassIcon = AssetIO.LoadSpriteFromResource(ZenMod<Plugin>.Instance, "compass_icon2.png");

        // The sunstone uses this ore's icon as its own.
        var baseItemForIcon = GlobalStatic.GetPrefab<ItemDrop>("FlametalOre")!;

        // Build pipeline
        var entries = new List<Action>
        {
            AddCraftingItem(PrefabNameCompass, "ShieldFlametal", compassIcon, "$item_compass", "$item_compass_description", .3f,
                Configs.CraftingStationCompass, Configs.CraftingStationLevelCompass, Configs.CraftingMaterialsCompass, Configs.CraftingEnabledCompass,
                out var compassItem),
            AddCraftingItem(PrefabNameSunstone, "FlametalOre", baseItemForIcon.GetIcon(), "$item_sunstone", "$item_sunstone_description", .3f,
                Configs.CraftingStationSunstone, Configs.CraftingStationLevelSunstone, Configs.CraftingMaterialsSunstone, Configs.CraftingEnabledSunstone,
                out var sunstoneItem)
        };

        // Apply the compass texture to the item's model
        compassItem.ApplyTextureToPrefab(compassIcon!.texture, 0.25f, Vector2.one * 2, new Vector2(0.1f, -0.85f), ItemAttachName);

        // Shrinks the sunstone mesh to a quarter and fixes its shared item data.
        InitPrefabItem(sunstoneItem, .25f);
        return () => entries.Do(sync => sync());
    }

    /// <summary>
    /// Also passed to ApplyTextureToPrefab for the compass model.
    /// </summary>
    private const string ItemAttachName = "compass";

    // Initialize the prefab item so that no matter what the config settings are at startup, it works
    private static void InitPrefabItem(CustomItem item, float scale3D)
    {
        //Label the attach name so it's easier to find
        item.ItemPrefab.transform.GetChild(0).name = ItemAttachName;

        //Untouchable Scaling for 3D Model
        item.ItemPrefab.GetComponentInChildren<MeshRenderer>().transform.localScale *= scale3D;

        // Untouchable item behavior
        var shared = item.ItemDrop.m_itemData.m_shared;
        // Carrying the item does not change movement speed.
        shared.m_movementModifier = 0f;
        shared.m_useDurability = false;  //Disable Durability under all scenarios
        shared.m_canBeReparied = false;   //Disable repairing of our navigation device. It's too powerful to just repair if it gets broken.
        shared.m_maxQuality = 1;          //Disable Quality, we don't want level 2 navigation devices.
        shared.m_value = 0;               // Just wanted to zero this out
    }

    /// <summary>
    /// Registers the item with a recipe built from the current config. The returned action later
    /// re-reads the station, level, materials and enabled flags.
    /// </summary>
    private static Action AddCraftingItem(string prefabName, string basePrefabName, Sprite? icon, string label, string description, float weight,
        ConfigEntry<string> station, ConfigEntry<int> stationLevel, ConfigEntry<StringList> materials, ConfigEntry<bool> isEnabled,
        out CustomItem craftingItem)
    {
        Logging<Plugin>.Info($"Add crafting item: {prefabName}, based on {basePrefabName}");

        craftingItem = new CustomItem(prefabName, basePrefabName, new ItemConfig
        {
            Name = label,
            Description = description,
            CraftingStation = station.Value,
            MinStationLevel = stationLevel.Value,
            Requirements = materials.Value.ToRequirementConfigs(':'),
            Icons = icon ? new[] { icon } : null,
            StackSize = 1,
            Weight = weight,
        });

        var shared = craftingItem.ItemDrop.m_itemData.m_shared;

        // Set before AddItem so the registered item already has the type the config calls for.
        SetPrefabItemType(shared);

        ItemManager.Instance.AddItem(craftingItem);

        shared.m_variants = 0;
        shared.m_teleportable = true; //I discovered you have to code these settings rather than set them in the editor

        // Captured once, so the sync action edits and re-adds this same recipe object.
        var recipe = craftingItem.Recipe;

        // Provide a sync action to apply config changes
        return () =>
        {
            SetPrefabItemType(shared);

            // A recipe exists only while crafting is required and this item is enabled.
            if (Configs.CraftToUse.Value && isEnabled.Value)
            {
                Logging<Plugin>.Info($"Update recipe: {prefabName}, based on {basePrefabName}");

                //Just override Jotunn's Recipe properties rather than removing/re-adding
                var data = recipe!.Recipe;
                data.m_craftingStation = PrefabManager.Instance.GetCraftingStation(station.Value);
                data.m_minStationLevel = stationLevel.Value;
                data.m_resources = materials.Value.ToRequirements(':');
                ItemManager.Instance.AddRecipe(recipe); // Back in if a setting took it out
            }
            else
            {
                Logging<Plugin>.Info($"Remove recipe: {prefabName}");
                ItemManager.Instance.RemoveRecipe(recipe);
            }
        };
    }

    // Modify the base item type so we can equip/unequip
    private static void SetPrefabItemType(ItemDrop.ItemData.SharedData shared)
    {
        // The item can be equipped only as a Utility item, so this needs both settings on.
        // Otherwise it is Misc with no equip time.
        if (Configs.CraftToUse.Value && Configs.EquipToUse.Value)
        {
            shared.m_equipDuration = 1f;
            shared.m_itemType = ItemDrop.ItemData.ItemType.Utility;
        }
        else
        {
            shared.m_equipDuration = 0f;
            shared.m_itemType = ItemDrop.ItemData.ItemType.Misc;
        }
    }

    // What happens to the navigation item when the player dies: into the tombstone, kept, or destroyed
    [HarmonyPatch(typeof(Player), nameof(Player.OnDeath))]
    private static class PlayerDeath
    {
        /// <summary>
        /// Carries the removed items from Prefix to Postfix, and is empty after every Postfix.
        /// </summary>
        private static List<ItemDrop.ItemData> _kept = new();

        [UsedImplicitly]
        [HarmonyPriority(Priority.First)] // Before the death pin patch looks for an empty inventory
        private static void Prefix(Player __instance)
        {
            // Tombstone leaves the inventory alone, so the items drop with everything else.
            if (Configs.PlayerDeath.Value == Configs.DeathRule.Tombstone) return;

            var inventory = __instance.GetInventory();
            // FindAll copies into a new list, so removing from the inventory below doesn't disturb
            // the loop.
            _kept = inventory.GetAllItems().FindAll(item => item.IsNavItem());
            _kept.ForEach(item => inventory.RemoveItem(item));

            // The items are already removed, so clearing here destroys them and Postfix has
            // nothing to return.
            if (Configs.PlayerDeath.Value == Configs.DeathRule.Destroy) _kept.Clear();
        }

        [UsedImplicitly]
        private static void Postfix(Player __instance)
        {
            // Keep: the items missed OnDeath's drop and now go back into the inventory.
            _kept.ForEach(item => __instance.GetInventory().AddItem(item));
            _kept.Clear();
        }
    }

    /// <summary>
    /// Returns null when the inventory holds no navigation item.
    /// </summary>
    public static ItemDrop.ItemData? FindNavItem(Inventory inventory)
    {
        Logging<Plugin>.Info("Scan inventory for navigation item");

        var equipToUse = Configs.EquipToUse.Value;

        ItemDrop.ItemData? item = null;

        foreach (var it in inventory.GetAllItems())
        {
            if (it.IsNavItem())
            {
                // for compass rule is:  equipped with EquipOnUse, always use it; if not equipped, only use if it's the current item
                // for sunstone rule is: prefer non-equipped, either is fine
                item ??= it;
                // With equipping off, the last compass wins over any sunstone. With it on, a
                // compass replaces only a choice that is not equipped.
                if (it.IsCompass() && (!equipToUse || !item.m_equipped)) item = it;

                // for compass rule is:  no matter what, always use equipped
                if (equipToUse && it.m_equipped) item = it;
            }
        }

        Logging<Plugin>.Info($"Navigation item: {item?.GetName() ?? "(None)"}");

        return item;
    }
}
