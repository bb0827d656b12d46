/*
 * Starts the mod by applying its Harmony patches and adding compass crafting items once vanilla
 * prefabs exist, then reapplies those items whenever any setting changes. Each frame it builds the
 * compass as soon as the minimap and HUD exist and updates it from then on. On destroy it shuts
 * the compass down and removes this mod's patches.
 */
using System;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using Jotunn.Managers;
using Zen;

namespace ZenCompass;

[BepInPlugin(PluginGUID, PluginName, PluginVersion)]
internal class Plugin : ZenMod<Plugin>
{
    public const string PluginName = "ZenCompass";
    public const string PluginVersion = "1.0.0";
    public const string PluginGUID = "ZenDragon." + PluginName;
    private const string ZenMapGUID = "ZenDragon.ZenMap";

    private readonly Harmony _harmony = new(PluginGUID);
    private Compass _compass;
    private Action _syncCraftingItems;

    internal static bool IsZenMapLoaded => Chainloader.PluginInfos.ContainsKey(ZenMapGUID);

    protected override void Awake()
    {
        base.Awake();
        // Forces the Configs static constructor to run now, before any patch or event reads a
        // setting; it does nothing if that constructor already ran.
        RuntimeHelpers.RunClassConstructor(typeof(Configs).TypeHandle);
        _harmony.PatchAll(typeof(Plugin).Assembly);
        PrefabManager.OnVanillaPrefabsAvailable += AddCraftingItems;
        // The null check covers a setting change that arrives before vanilla prefabs are
        // available, when no sync delegate exists yet.
        Config.SettingChanged += delegate { _syncCraftingItems?.Invoke(); };
    }

    private void AddCraftingItems()
    {
        // Unsubscribes first, so the items are added only once even if the event is raised again.
        PrefabManager.OnVanillaPrefabsAvailable -= AddCraftingItems;
        _syncCraftingItems = CompassItem.AddCraftingItems();
        _syncCraftingItems();
    }

    private void Update()
    {
        // Both instances are tested with Unity's object truthiness; the compass is built on the
        // first frame they both exist and is never rebuilt afterward.
        if (_compass == null && Minimap.instance && Hud.instance) _compass = new Compass();
        _compass?.Update();
        DeathPinPatch.CheckForceRemoveButtonPress();
    }

    private void OnDestroy()
    {
        _compass?.Shutdown();
        // Removes only the patches made under this mod's id, so other mods' Harmony patches stay
        // in place.
        _harmony.UnpatchAll(PluginGUID);
    }
}
