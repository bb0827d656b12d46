// stubs/Game: a stand-in for Valheim with BepInEx, playing the host's part and no more. It builds the stand-in game,
// loads the plug-ins as BepInEx does (ZenCompass, and any in BepInEx/plugins under the working folder), runs frames
// and takes typed commands from standard input, one a line. The mod's log goes to standard error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Game;

internal static class Program
{
    private const float FrameTime = 0.02f;
    private const string ModGUID = "ZenDragon.ZenCompass";

    private static void Main()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        BuildPrefabs();
        LoadPlugins();
        PrefabManager.VanillaPrefabsAvailable();
        foreach (var type in new[] { typeof(EnvMan), typeof(Minimap), typeof(Hud), typeof(Player), typeof(Camera) })
            new GameObject(type.Name, type);
        Engine.Frame(FrameTime);

        for (string line; (line = Console.ReadLine()) != null;)
        {
            line = line.Trim();
            if (line == "" || line.StartsWith('#')) continue;
            try { Run(line); }
            catch (Exception e) { Console.WriteLine($"error: {line}: {e.Message}"); }
        }
    }

    // Vanilla items (with a model to attach to) and crafting stations
    private static void BuildPrefabs()
    {
        new GameObject("_GameMain", typeof(ObjectDB), typeof(ZNetScene));
        foreach (var name in "ShieldFlametal,FlametalOre,Ruby,FineWood,Crystal,IronNails,BronzeNails,BoneFragments,Obsidian".Split(','))
        {
            var prefab = new GameObject(name, typeof(ItemDrop));
            new GameObject("attach", typeof(MeshRenderer)).transform.SetParent(prefab.transform, false);
            var item = prefab.GetComponent<ItemDrop>().m_itemData;
            item.m_dropPrefab = prefab;
            item.m_shared.m_name = "$item_" + name.ToLowerInvariant();
            item.m_shared.m_itemType = name == "ShieldFlametal" ? ItemDrop.ItemData.ItemType.Shield : ItemDrop.ItemData.ItemType.Material;
            item.m_shared.m_icons = [new Sprite { name = name }];
            ObjectDB.instance.m_items.Add(prefab);
            ZNetScene.instance.m_prefabs.Add(prefab);
        }
        foreach (var name in "piece_workbench,forge,piece_stonecutter,piece_cauldron,piece_artisanstation,blackforge,piece_magetable".Split(','))
            ZNetScene.instance.m_prefabs.Add(new GameObject(name, typeof(CraftingStation)));
    }

    private static void LoadPlugins()
    {
        // Only .dll files lying directly in BepInEx/plugins are loaded, while BepInEx also
        // searches subfolders and orders plugins by their declared dependencies.
        var plugins = Directory.GetFiles(Directory.CreateDirectory(Path.Combine("BepInEx", "plugins")).FullName, "*.dll").Select(Assembly.LoadFrom)
            .Prepend(Assembly.Load("ZenCompass"))
            .SelectMany(assembly => assembly.GetTypes()).Where(type => type.IsSubclassOf(typeof(BaseUnityPlugin)))
            .Select(type => (type, metadata: type.GetCustomAttribute<BepInPlugin>()))
            .Where(plugin => plugin.metadata != null).ToList();

        // Registers every plugin's info before any instance is created, so a lookup in
        // Chainloader.PluginInfos during Awake finds plugins loaded later, unlike BepInEx, which
        // records each info just before adding that plugin.
        foreach (var (_, metadata) in plugins) Chainloader.PluginInfos[metadata.GUID] = new PluginInfo { Metadata = metadata };
        foreach (var (type, metadata) in plugins)
            Chainloader.PluginInfos[metadata.GUID].Instance = (BaseUnityPlugin)new GameObject(metadata.Name).AddComponent(type);
    }

    private static void Run(string line)
    {
        var command = line.Split(' ', 2);
        var arg = command.ElementAtOrDefault(1)?.Trim() ?? "";
        var args = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var player = Player.m_localPlayer;
        var inventory = player.GetInventory();

        switch (command[0])
        {
            case "give":
                var prefab = ObjectDB.instance.GetItemPrefab(arg) ?? throw new ArgumentException($"unknown prefab {arg}");
                var item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
                item.m_dropPrefab = prefab;
                inventory.AddItem(item);
                break;
            case "remove": inventory.RemoveItem(Item(arg)); break;
            case "equip": player.EquipItem(Item(arg)); break;
            case "unequip": player.UnequipItem(Item(arg)); break;
            case "move": player.transform.position = new Vector3(Number(args[0]), 0, Number(args[1])); break;
            case "face": player.transform.eulerAngles = new Vector3(0, Number(arg), 0); break;
            case "look": Camera.current.transform.eulerAngles = new Vector3(0, Number(arg), 0); break;
            case "biome": player.m_currentBiome = Enum.Parse<Heightmap.Biome>(arg); break;
            case "weather":
                EnvMan.instance.m_currentEnv = EnvMan.instance.m_environments.Find(e => e.m_name == arg) ?? throw new ArgumentException($"unknown environment {arg}");
                break;
            case "time":
                var fraction = Number(arg);
                EnvMan.instance.m_smoothDayFraction = fraction is >= 0 and <= 1 ? fraction : throw new ArgumentException("day fraction is from 0 to 1");
                break;
            case "pin":
                Minimap.instance.AddPin(new Vector3(Number(args[0]), 0, Number(args[1])), args.Length > 2 ? Enum.Parse<Minimap.PinType>(args[2]) : Minimap.PinType.Icon0);
                break;
            case "map": Minimap.instance.SetMapMode(Switch(arg, "open", "close") ? Minimap.MapMode.Large : Minimap.MapMode.Small); break;
            case "ship": player.m_shipCaptain = Switch(arg, "captain", "off"); break;
            case "interior": player.m_interior = Switch(arg, "on", "off"); break;
            case "god": player.m_godMode = Switch(arg, "on", "off"); break;
            case "die": player.OnDeath(); break;
            case "respawn": player.m_dead = false; break;
            case "loot":
                var tombstone = Object.FindObjectsOfType<TombStone>()
                    .OrderBy(t => (t.transform.position - player.transform.position).magnitude).FirstOrDefault() ?? throw new ArgumentException("no tombstone");
                foreach (var loot in tombstone.m_inventory.GetAllItems().ToList())
                {
                    tombstone.m_inventory.RemoveItem(loot);
                    inventory.AddItem(loot);
                }
                break;
            case "key":
                ZInput.m_keyDown = Enum.Parse<KeyCode>(arg);
                Engine.Frame(FrameTime);
                ZInput.m_keyDown = KeyCode.None;
                return;
            case "set":
                var setting = arg.Split('=', 2);
                var path = setting[0].Split('/', 2);
                Chainloader.PluginInfos[ModGUID].Instance.Config[new ConfigDefinition(path[0], path[1])].SetSerializedValue(setting[1]);
                break;
            case "wait":
                for (var time = 0f; time < Number(arg); time += FrameTime) Engine.Frame(FrameTime);
                return;
            case "unload": Object.Destroy(Chainloader.PluginInfos[ModGUID].Instance.gameObject); break;
            case "show": Console.WriteLine(Show()); return;
            case "pins":
                foreach (var pin in Minimap.instance.m_pins) Console.WriteLine($"pin {pin.m_type} {pin.m_pos.x} {pin.m_pos.z}");
                return;
            case "recipes":
                foreach (var recipe in ObjectDB.instance.m_recipes)
                    Console.WriteLine($"recipe {recipe.m_item.name} station={(recipe.m_craftingStation ? recipe.m_craftingStation.name : "none")} " +
                                      $"level={recipe.m_minStationLevel} needs={string.Join(",", recipe.m_resources.Select(r => $"{r.m_resItem.name}:{r.m_amount}"))}");
                return;
            case "inventory":
                foreach (var i in inventory.GetAllItems())
                    Console.WriteLine($"item {i.m_dropPrefab.name} equipped={i.m_equipped} type={i.m_shared.m_itemType} weight={i.m_shared.m_weight}");
                return;
            default: throw new ArgumentException("unknown command");
        }
        Engine.Frame(FrameTime);
    }

    private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    private static bool Switch(string arg, string on, string off) =>
        arg == on || (arg == off ? false : throw new ArgumentException($"{on} or {off}"));

    private static ItemDrop.ItemData Item(string prefab) =>
        Player.m_localPlayer.GetInventory().GetAllItems().Find(i => i.m_dropPrefab.name == prefab) ?? throw new ArgumentException($"no {prefab} in the inventory");

    // One line of what the HUD shows
    private static string Show()
    {
        var map = Minimap.instance;
        var hud = Hud.instance;
        var root = map.m_mapSmall.transform.Find("ZenCompass_Root");
        var radar = map.m_pinRootSmall.gameObject.activeSelf ? "on" : "off";
        if (!root) return $"compass=none pinRoot={map.m_pinRootSmall.parent.name} radar={radar}";

        Transform Part(string name) => root.Find("compass_" + name);
        string Angle(Transform t) => (MathF.Round(t.eulerAngles.z, 1) % 360).ToString("0.0");
        var ring = Part("ring");
        var color = ring.GetComponent<Image>().color;
        var icons = map.m_pinRootSmall.Cast<Transform>().Count(pin => ((Vector2)pin.localPosition).magnitude <= 84);

        var shown = new Dictionary<string, object>
        {
            ["visible"] = map.m_smallRoot.activeSelf,
            ["scale"] = root.localScale.x.ToString("0.0"),
            ["displayScale"] = map.m_smallRoot.transform.localScale.x.ToString("0.0"),
            ["north"] = Angle(map.m_mapSmall.transform),
            ["needle"] = Angle(Part("needle")),
            ["heading"] = Angle(Part("heading")),
            ["looking"] = Angle(Part("looking")),
            ["parts"] = string.Join(",", new[] { "needle", "heading", "looking" }.Where(p => Part(p).gameObject.activeSelf).DefaultIfEmpty("none")),
            ["ring"] = ring.GetComponent<Image>().overrideSprite ? "sun" : "plain",
            ["ringAngle"] = Angle(ring),
            ["ringColor"] = $"{MathF.Round(color.r * 255)},{MathF.Round(color.g * 255)},{MathF.Round(color.b * 255)}",
            ["radar"] = radar,
            ["radarPins"] = icons,
            ["wind"] = hud.m_shipWindIcon.enabled,
            ["shipUnder"] = root.Find(map.m_smallShipMarker.name + "(Clone)").GetComponent<Image>().enabled,
            ["windRing"] = hud.m_shipWindIndicatorRoot.Find("Circle").gameObject.activeSelf,
            ["shipOver"] = hud.m_shipWindIndicatorRoot.Find("Ship").GetComponent<Image>().enabled,
            ["shipControls"] = hud.m_shipControlsRoot.activeSelf,
            ["shipControlsX"] = hud.m_shipControlsRoot.transform.position.x.ToString("0.0"),
            ["statusX"] = hud.m_statusEffectListRoot.position.x.ToString("0.0"),
        };
        return string.Join(" ", shown.Select(p => $"{p.Key}={p.Value}"));
    }
}
