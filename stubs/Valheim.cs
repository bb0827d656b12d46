// Stand-in for Valheim (assembly_valheim): a plain replacement for the game classes and members that src/ calls,
// with the vanilla HUD objects that src/ finds by name and the game's own per-frame work that the mod rests on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class Heightmap
{
    [Flags]
    public enum Biome { None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512, All = 895 }
}

public static class Utils
{
    public static float YawFromDirection(Vector3 dir) => (MathF.Atan2(dir.x, dir.z) * 180 / MathF.PI + 360) % 360;

    // Stand-in helper: a UI object under a parent, as the game's scenes lay them out
    internal static RectTransform Ui(Transform parent, string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent, false);
        return (RectTransform)go.transform;
    }
}

public static class ZInput
{
    public static KeyCode m_keyDown; // stand-in: the key that is down this frame, set by stubs/Game
    public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == m_keyDown;
}

public static class GuiScaler
{
    public static float m_largeGuiScale = 1;
}

public class EnvSetup
{
    public string m_name;
    public bool m_alwaysDark;
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    public List<EnvSetup> m_environments = [];
    public float m_transitionDuration = 2;
    public EnvSetup m_currentEnv;
    public float m_smoothDayFraction = 0.5f;

    private void Awake()
    {
        instance = this;
        // Valheim's environment names; * marks the always dark ones
        foreach (var name in ("Clear,Twilight_Clear,Misty,Heath clear,DeepForest Mist,Darklands_dark*,Rain,LightRain,ThunderStorm,nofogts," +
                              "SwampRain,Snow,Twilight_Snow,SnowStorm,Twilight_SnowStorm,Mistlands_clear,Mistlands_rain,Ashlands_ashrain," +
                              "Ashlands_storm,Ashlands_misty,Crypt*,SunkenCrypt*,Caves*,InfectedMine*").Split(','))
            m_environments.Add(new EnvSetup { m_name = name.TrimEnd('*'), m_alwaysDark = name.EndsWith('*') });
        m_currentEnv = m_environments[0];
    }

    public EnvSetup GetCurrentEnvironment() => m_currentEnv;
    public float GetDayFraction() => m_smoothDayFraction;
    public static bool IsNight() => instance.m_smoothDayFraction is < 0.25f or > 0.75f;
    public static bool IsDaylight() => !IsNight() && !instance.m_currentEnv.m_alwaysDark;
}

public class Minimap : MonoBehaviour
{
    public enum PinType { Icon0, Icon1, Icon2, Icon3, Death, Bed, Icon4, Shout, None, Boss, Player, RandomEvent, Ping, EventArea }
    public enum MapMode { None, Small, Large }

    public class PinData
    {
        public PinType m_type;
        public Vector3 m_pos;
    }

    public static Minimap instance;
    public GameObject m_smallRoot, m_mapSmall;
    public RectTransform m_smallMarker, m_windMarker, m_smallShipMarker, m_biomeNameSmall, m_pinNameRootSmall, m_pinRootSmall;
    public Image m_mapImageSmall;
    public float m_minZoom = 0.01f, m_smallZoom = 0.01f;
    public readonly List<PinData> m_pins = [];
    private MapMode m_mode = MapMode.Small;

    private void Awake()
    {
        instance = this;
        m_smallRoot = Utils.Ui(transform, "small", typeof(Image)).gameObject;
        m_smallRoot.transform.localPosition = new Vector3(860, 440, 0);
        Utils.Ui(m_smallRoot.transform, "Key tip");
        m_biomeNameSmall = Utils.Ui(m_smallRoot.transform, "biome");
        m_mapSmall = Utils.Ui(m_smallRoot.transform, "map", typeof(RectMask2D)).gameObject;
        var map = m_mapSmall.transform;
        m_mapImageSmall = Utils.Ui(map, "map_image", typeof(Image)).GetComponent<Image>();
        m_pinRootSmall = Utils.Ui(map, "pin_root");
        m_pinNameRootSmall = Utils.Ui(map, "pin_name_root");
        m_smallMarker = Utils.Ui(map, "player_marker", typeof(Image));
        m_windMarker = Utils.Ui(map, "wind_marker", typeof(Image));
        m_smallShipMarker = Utils.Ui(map, "ship_marker", typeof(Image));
    }

    // The small map's pin icons, laid out around the player as the map's zoom shows them
    private void Update()
    {
        foreach (Transform icon in m_pinRootSmall) Destroy(icon.gameObject);
        if (!Player.m_localPlayer) return;

        var center = Player.m_localPlayer.transform.position;
        var scale = 84 / (m_smallZoom * 20000);
        foreach (var pin in m_pins)
        {
            var at = new Vector3(pin.m_pos.x - center.x, pin.m_pos.z - center.z, 0) * scale;
            if (Math.Abs(at.x) <= 84 && Math.Abs(at.y) <= 84)
                Utils.Ui(m_pinRootSmall, pin.m_type.ToString(), typeof(Image)).localPosition = at;
        }
    }

    public static bool IsOpen() => instance && instance.m_mode == MapMode.Large;
    /// <summary>
    /// Only the mode is stored; the game's SetMapMode also shows or hides the small and large map
    /// roots.
    /// </summary>
    public void SetMapMode(MapMode mode) => m_mode = mode;

    public PinData AddPin(Vector3 pos, PinType type)
    {
        var pin = new PinData { m_pos = pos, m_type = type };
        m_pins.Add(pin);
        return pin;
    }

    public void RemovePin(PinData pin) => m_pins.Remove(pin);

    public PinData GetClosestPin(Vector3 pos, float radius) =>
        m_pins.Select(pin => (pin, distance: new Vector2(pin.m_pos.x - pos.x, pin.m_pos.z - pos.z).magnitude))
            .Where(p => p.distance < radius).OrderBy(p => p.distance).FirstOrDefault().pin;
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public GameObject m_shipHudRoot, m_shipControlsRoot;
    public RectTransform m_shipWindIndicatorRoot, m_statusEffectListRoot;
    public Image m_shipWindIcon;

    private void Awake()
    {
        instance = this;
        m_statusEffectListRoot = Utils.Ui(transform, "StatusEffects");
        m_statusEffectListRoot.localPosition = new Vector3(700, 440, 0);
        m_shipHudRoot = Utils.Ui(transform, "ShipHud").gameObject;
        m_shipHudRoot.transform.localPosition = new Vector3(700, -300, 0);
        m_shipWindIndicatorRoot = Utils.Ui(m_shipHudRoot.transform, "WindIndicator");
        Utils.Ui(m_shipWindIndicatorRoot, "Ship", typeof(Image));
        Utils.Ui(m_shipWindIndicatorRoot, "Circle", typeof(Image));
        m_shipWindIcon = Utils.Ui(m_shipWindIndicatorRoot, "WindIcon", typeof(Image)).GetComponent<Image>();
        m_shipControlsRoot = Utils.Ui(m_shipHudRoot.transform, "ShipControls").gameObject;
        m_shipControlsRoot.transform.localPosition = new Vector3(0, 120, 0);
        m_shipControlsRoot.SetActive(false);
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = [];
    public Action m_onChanged;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public int NrOfItems() => m_inventory.Count;

    /// <summary>
    /// This always succeeds here, with no capacity check and no stacking, while the game's
    /// inventory refuses an item it has no room for.
    /// </summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        m_inventory.Add(item);
        m_onChanged?.Invoke();
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        var removed = m_inventory.Remove(item);
        m_onChanged?.Invoke();
        return removed;
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    // A prefab's copy has its own item data, as Unity's serializer copies it
    internal override Component Clone()
    {
        var copy = (ItemDrop)base.Clone();
        copy.m_itemData = m_itemData.Clone();
        copy.m_itemData.m_shared = m_itemData.m_shared.Clone();
        return copy;
    }

    public class ItemData
    {
        public SharedData m_shared = new();
        public bool m_equipped;
        public GameObject m_dropPrefab;
        public bool IsEquipped() => m_equipped;
        public ItemData Clone() => (ItemData)MemberwiseClone();

        public enum ItemType { None = 0, Material = 1, Shield = 5, Misc = 16, Utility = 18 }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType;
            public Sprite[] m_icons = [];
            public float m_weight = 1, m_movementModifier, m_equipDuration;
            public int m_maxQuality = 1, m_variants, m_value;
            public bool m_teleportable = true, m_useDurability, m_canBeReparied;
            internal SharedData Clone() => (SharedData)MemberwiseClone();
        }
    }
}

public class Humanoid : MonoBehaviour
{
    protected readonly Inventory m_inventory = new();
    public Inventory GetInventory() => m_inventory;

    // One item of a kind is equipped; materials and misc items are not equipped
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        var type = item.m_shared.m_itemType;
        if (type is ItemDrop.ItemData.ItemType.Material or ItemDrop.ItemData.ItemType.Misc) return false;
        foreach (var other in m_inventory.GetAllItems().Where(i => i.m_shared.m_itemType == type)) other.m_equipped = false;
        item.m_equipped = true;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true) => item.m_equipped = false;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public bool m_teleporting;
    public float m_teleportCooldown;
    // Stand-in state, set by stubs/Game's commands
    public Heightmap.Biome m_currentBiome = Heightmap.Biome.Meadows;
    public bool m_shipCaptain, m_interior, m_godMode, m_dead;

    private void Awake()
    {
        m_localPlayer = this;
        m_inventory.m_onChanged = OnInventoryChanged;
    }

    private void Update() => m_teleportCooldown += Time.deltaTime;

    public bool IsShipCaptain() => m_shipCaptain;
    /// <summary>
    /// Only the captain flag counts here; in the game a player attached to a ship without steering
    /// also counts.
    /// </summary>
    public bool IsAttachedToShip() => m_shipCaptain;
    /// <summary>
    /// This is fixed to false in this stub; the game returns true while the player rides a saddled
    /// creature.
    /// </summary>
    public bool IsRiding() => false;
    public Heightmap.Biome GetCurrentBiome() => m_currentBiome;
    public bool InGodMode() => m_godMode;
    public bool IsDead() => m_dead;
    public bool InInterior() => m_interior;

    /// <summary>
    /// The body is empty here; the game's handler updates the player's known items and recipes on
    /// each change.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnInventoryChanged() { }

    // The inventory goes into a tombstone at the player's spot, and a Death pin marks it
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDeath()
    {
        m_dead = true;
        if (m_inventory.NrOfItems() > 0)
        {
            var tombstone = new GameObject("Player_tombstone", typeof(TombStone)).GetComponent<TombStone>();
            tombstone.transform.position = transform.position;
            foreach (var item in m_inventory.GetAllItems().ToList())
            {
                item.m_equipped = false;
                m_inventory.RemoveItem(item);
                tombstone.m_inventory.AddItem(item);
            }
        }
        Minimap.instance.AddPin(transform.position, Minimap.PinType.Death);
    }
}

public class TombStone : MonoBehaviour
{
    public readonly Inventory m_inventory = new();

    private void Update() => UpdateDespawn();

    // The periodic despawn check: a looted (empty) tombstone goes
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateDespawn()
    {
        if (m_inventory.NrOfItems() == 0) Destroy(gameObject);
    }
}

public class CraftingStation : MonoBehaviour;

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
    }
}

public class Recipe : Object
{
    public ItemDrop m_item;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = [];
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = [];
    public List<Recipe> m_recipes = [];
    private void Awake() => instance = this;
    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(item => item.name == name);
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = [];
    private void Awake() => instance = this;
    public GameObject GetPrefab(string name) => m_prefabs.FirstOrDefault(prefab => prefab.name == name);
}
