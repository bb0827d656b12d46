/*
 * Turns the game's small minimap into a round compass HUD with radar pins, a north needle, heading
 * and camera arrows, and a ring that can follow the sun. The constructor hides the stock minimap
 * pieces, builds image children under a new root inside the small map, and moves the small pin
 * root under a mask. Update runs each frame in a fixed order: item lookup, malfunction check, pin
 * counting, scaling, view mode choice, then rotation and HUD placement. A Harmony postfix raises a
 * static flag when the local player's inventory or equipment changes, so item lookups run only
 * after a change. Malfunction rules are parsed from config into a biome-to-environments map and
 * parsed again whenever that setting changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zen.Lib;
using static Zen.Lib.AssetIO;
using Object = UnityEngine.Object;

namespace ZenCompass;

internal class Compass
{
    /// <summary>
    /// Z rotations in degrees, written by UpdateRotation and read back through North, Looking and
    /// Heading.
    /// </summary>
    private float _northAngle = 0;
    private float _lookingAngle = 0;
    private float _headingAngle = 0;

    private CompassConstants.ViewMode _viewMode = SmallOrLarge;
    /// <summary>
    /// Time of the last item lookup; InventoryCheck waits at least InvLookupFrequency seconds
    /// between lookups.
    /// </summary>
    private double _lastInvLookup;
    private const double InvLookupFrequency = 0.5;

    /// <summary>
    /// Navigation item found by CompassItem.FindNavItem; keeps its last value while both CraftToUse
    /// and EquipToUse are off.
    /// </summary>
    private ItemDrop.ItemData _inventoryItem;

    private readonly GameObject _root;
    private readonly GameObject _needle;
    private readonly GameObject _center;
    private readonly GameObject _heading;
    private readonly GameObject _looking;
    private readonly GameObject _glass;
    private readonly GameObject _mask;
    private readonly GameObject _ship;
    private readonly GameObject _ring;
    private readonly Sprite _ringSun;
    private readonly Image _lookingImage;
    private readonly Image _ringImage;

    private readonly Image _shipIndicatorUnder;
    private readonly Image _shipIndicatorOver;

    private readonly Transform _windRing;
    private readonly Image _windIcon;
    /// <summary>
    /// Original parent of the small pin root, kept so Shutdown can move the pins back.
    /// </summary>
    private readonly Transform _originalPinRootParent;

    /// <summary>
    /// Time the radar was first seen empty; CheckViewMode measures the shrink delay from it.
    /// </summary>
    private double _radarEmptyTimestamp;
    private bool _isRadarEmptyForDuration;
    private bool _isRadarExpanded;
    private bool _isRadarShrunk;
    private int _radarPinCount;
    /// <summary>
    /// Tracks the current tint so a crossfade starts only when daylight or interior state flips.
    /// </summary>
    private bool _isDarkMode;

    public Vector3 North => new(0, 0, _northAngle);
    public Vector3 Looking => new(0, 0, _lookingAngle);
    public Vector3 Heading => new(0, 0, _headingAngle);
    internal Transform transform => _root.transform;
    private static Transform SmallMap => Minimap.instance.m_mapSmall.transform;
    /// <summary>
    /// Also true when crafting is not required, so the needle can show without any item.
    /// </summary>
    private bool IsCompass => CompassItem.IsCompass(_inventoryItem) || !Configs.CraftToUse.Value;
    private bool IsSunstone => CompassItem.IsSunstone(_inventoryItem);

    /// <summary>
    /// Needs Minimap.instance and Hud.instance to exist.
    /// </summary>
    internal Compass()
    {
        var m = Minimap.instance;

        m.m_smallMarker.gameObject.SetActive(false);
        m.m_windMarker.gameObject.SetActive(false);
        m.m_biomeNameSmall.gameObject.SetActive(false);

        m.m_smallShipMarker.GetComponent<Image>().enabled = false;
        m.m_pinNameRootSmall.gameObject.SetActive(false);
        m.m_smallRoot.transform.Find("Key tip").gameObject.SetActive(false);
        m.m_mapSmall.GetComponent<RectMask2D>().enabled = false;
        m.m_smallRoot.GetComponent<Image>().enabled = false;
        m.m_mapImageSmall.enabled = false;

        // The small map is enlarged by RenderScale and set at PositionInit, the large-compass
        // position.
        m.m_mapSmall.transform.localScale = Vector2.one * CompassConstants.RenderScale;
        m.m_mapSmall.transform.localPosition = CompassConstants.PositionInit;

        _root = new GameObject("ZenCompass_Root");
        _root.transform.SetParent(SmallMap, false);
        // As first sibling the compass is drawn before the small map's other children, so those
        // render over it.
        _root.transform.SetAsFirstSibling();
        _root.transform.localScale = Vector3.one * CompassConstants.CompassScale;

        _ship = Object.Instantiate(Minimap.instance.m_smallShipMarker.gameObject, _root.transform);
        _ship.transform.localScale = Vector3.one * 2;
        _ship.SetActive(true);

        // Sibling order sets draw order: the looking arrow is drawn first and the ring last, over
        // the rest.
        _looking = LoadCompassImage("compass_looking.png", _root);
        _center = LoadCompassImage("compass_center.png", _root);
        _needle = LoadCompassImage("compass_needle.png", _root);
        _heading = LoadCompassImage("compass_heading.png", _root);
        _glass = LoadCompassImage("compass_glass.png", _root);
        _mask = LoadCompassImage("compass_mask.png", _root);
        _ring = LoadCompassImage("compass_ring.png", _root);
        _ringSun = LoadSpriteFromResource(Plugin.Instance, "compass_ring_time.png");
        _ringImage = _ring.GetComponent<Image>();
        _lookingImage = _looking.GetComponent<Image>();

        // With showMaskGraphic off, the mask sprite is not drawn but clips its children, so pins
        // moved under it are cut to the compass face.
        var mask = _mask.AddComponent<Mask>();
        mask.showMaskGraphic = false;

        _originalPinRootParent = Minimap.instance.m_pinRootSmall.parent;
        Minimap.instance.m_pinRootSmall.SetParent(_mask.transform);

        _shipIndicatorUnder = _ship.GetComponent<Image>();
        _shipIndicatorOver = Hud.instance.m_shipWindIndicatorRoot.Find("Ship").gameObject.GetComponent<Image>();
        _windRing = Hud.instance.m_shipWindIndicatorRoot.Find("Circle");
        // Hidden until the player captains a ship; UpdateWindVisibility swaps it with the compass
        // ring.
        _windRing.gameObject.SetActive(false);

        _windIcon = Hud.instance.m_shipWindIcon;
        _windIcon.transform.localScale = Vector3.one / 2f;

        // Keeps the ship HUD drawn above sibling HUD elements.
        Hud.instance.m_shipHudRoot.transform.SetAsLastSibling();

        // Parses once now and again on every change of the config value.
        Configs.MalfunctionConditions.SettingChanged += delegate { ParseMalfunctionConditions(); };
        ParseMalfunctionConditions();
    }

    public void Shutdown()
    {
        Plugin.Log.Info("Unloading");
        // Nothing is restored once the minimap has been destroyed.
        if (!Minimap.instance) return;

        _root.transform.localScale = Vector3.one * CompassConstants.CompassScale;
        // The pin root is reactivated and moved back before destroying the root, because Destroy
        // would otherwise take it along as a descendant of the mask.
        Minimap.instance.m_pinRootSmall.gameObject.SetActive(true);
        Minimap.instance.m_pinRootSmall.SetParent(_originalPinRootParent);
        Object.Destroy(_root);
    }

    #region InventoryWatcher

    /// <summary>
    /// Static so the static patch class can set it; starts true so the first Update performs a
    /// lookup.
    /// </summary>
    private static bool _isInventoryChanged = true;

    /// <summary>
    /// Harmony patches the three methods returned by TargetMethods and runs Postfix after each.
    /// </summary>
    [HarmonyPatch]
    private static class InventoryWatcher
    {
        [UsedImplicitly]
        private static IEnumerable<MethodBase> TargetMethods()
        {
            return new[]
            {
                AccessTools.DeclaredMethod(typeof(Player), nameof(Player.OnInventoryChanged)),
                AccessTools.DeclaredMethod(typeof(Humanoid), nameof(Humanoid.EquipItem)),
                AccessTools.DeclaredMethod(typeof(Humanoid), nameof(Humanoid.UnequipItem))
            };
        }

        [UsedImplicitly]
        private static void Postfix(Humanoid __instance)
        {
            // Only the local player counts, since other humanoids also equip and unequip items.
            if (Player.m_localPlayer == __instance) _isInventoryChanged = true;
        }
    }

    #endregion

    #region Malfunctions

    private const double MalfunctionCheckFrequency = 2; // How often to check for leaving malfunction environment (Sec)

    /// <summary>
    /// Start time of the current malfunction, driving the needle and ring wobble; the coroutine
    /// field is non-null while a delayed state change is pending.
    /// </summary>
    private double _lastMalfunctionCheckTime;
    private bool _isMalfunction;
    private double _malfunctionTime;
    private Coroutine _malfunctionDelayCoroutine;

    /// <summary>
    /// A null value means any environment in that biome; an array lists the matching environments.
    /// </summary>
    private readonly Dictionary<Heightmap.Biome, EnvSetup[]> _malfunctionConditions = new();

    #endregion

    /// <summary>
    /// Order matters: the item lookup precedes checks that read _inventoryItem, and UpdateRadar
    /// sets the pin count before CheckViewMode reads it and UpdateViewScale applies the resulting
    /// mode.
    /// </summary>
    internal void Update()
    {
        if (!Player.m_localPlayer) return;

        bool isShipCaptain = Player.m_localPlayer.IsShipCaptain();
        bool isSteer = Player.m_localPlayer.IsAttachedToShip();
        bool isMount = Player.m_localPlayer.IsRiding();

        InventoryCheck();
        MalfunctionCheck();

        UpdateRadar();
        UpdateConfigScale();
        CheckViewMode(isShipCaptain || isSteer || isMount);
        UpdateViewScale();

        UpdateRotation(isShipCaptain);
        UpdateStatusEffectsPosition();
        UpdateShipPowerIndicatorPosition();
        UpdateShipIndicator(isShipCaptain);
        UpdateWindVisibility(isShipCaptain);
        UpdateSunPosition();
    }

    private void InventoryCheck()
    {
        if (!Configs.CraftToUse.Value && !Configs.EquipToUse.Value) return;

        // The flag is cleared only after a lookup, so a change inside the throttle window is
        // picked up once it ends.
        if (!_isInventoryChanged) return;
        if (Time.timeAsDouble < (_lastInvLookup + InvLookupFrequency)) return;

        _inventoryItem = CompassItem.FindNavItem(Player.m_localPlayer.GetInventory());
        _lastInvLookup = Time.timeAsDouble;
        _isInventoryChanged = false;
    }

    private void MalfunctionCheck()
    {
        // While teleporting or with a teleport cooldown below the check interval, the check runs
        // every frame instead of every two seconds.
        var isTemporaryInvincible = Player.m_localPlayer.m_teleporting ||
                                    Player.m_localPlayer.m_teleportCooldown < MalfunctionCheckFrequency;

        if (Time.timeAsDouble < (_lastMalfunctionCheckTime + MalfunctionCheckFrequency) && !isTemporaryInvincible)
            return;

        _lastMalfunctionCheckTime = Time.timeAsDouble;

        var currentBiome = Player.m_localPlayer.GetCurrentBiome();
        var currentEnv = EnvMan.instance.GetCurrentEnvironment();

        // HasFlag lets a key holding several biome flags match any of them; with a zero current
        // biome it is true for every key.
        bool inTargetBiome = _malfunctionConditions.Keys.Any(biome => biome.HasFlag(currentBiome));

        // True when the biome has an entry that is either null, meaning any weather, or names the
        // current environment.
        bool IsTargetEnv(Heightmap.Biome biome) =>
            _malfunctionConditions.TryGetValue(biome, out var envConditions) &&
            (envConditions == null || envConditions.Any(env => env.m_name == currentEnv?.m_name));

        // An All entry applies in every biome; otherwise only the entry keyed by exactly the
        // current biome is used.
        bool inTargetEnv = IsTargetEnv(Heightmap.Biome.All) || IsTargetEnv(currentBiome);

        bool itemAllow = Configs.AllowForItem(Configs.MalfunctionEnabled.Value, _inventoryItem);
        // God mode never malfunctions.
        bool malfunction = (inTargetBiome && inTargetEnv && itemAllow) &&
                           !Player.m_localPlayer.InGodMode();

        Plugin.Log.Debug(
            $"Malfunction? {malfunction}, itemAllow? {itemAllow} Biome: {currentBiome} Env: {currentEnv.m_name} InBiome: {inTargetBiome} InEnv: {inTargetEnv}");


        if (malfunction == _isMalfunction)
            return;

        // Delay malfunction state change so can't spam craft while status toggles rapidly
        _malfunctionDelayCoroutine ??= Plugin.Instance.Delay(Configs.MalfunctionTransitionDelay.Value, () =>
        {
            _isMalfunction = malfunction;
            // Zero when the malfunction ends.
            _malfunctionTime = malfunction ? Time.timeAsDouble : 0;
            _malfunctionDelayCoroutine = null;
        });
    }

    /// <summary>
    /// Each entry is a biome name mapped to "All" or to weather names joined by '|', for example
    /// "Mountain=A|B" storing the two environments named A and B. An unknown biome or weather name
    /// throws, is logged, and skips only that entry.
    /// </summary>
    private void ParseMalfunctionConditions()
    {
        var environments = EnvMan.instance.m_environments;
        // Clearing first drops entries removed from the config.
        _malfunctionConditions.Clear();

        foreach (var (key, value) in Configs.MalfunctionConditions.Value.ToDictionary().AsTuple<string, string>())
        {
            try
            {
                var biome = (Heightmap.Biome)Enum.Parse(typeof(Heightmap.Biome), key);

                if (value == "All")
                {
                    _malfunctionConditions[biome] = null;
                    continue;
                }

                var weatherNames = value.Split('|');

                if (!weatherNames.All(w => environments.Any(e => e.m_name == w)))
                    throw new Exception("Invalid weather");

                _malfunctionConditions[biome] = environments.FindAll(e => weatherNames.Contains(e.m_name)).ToArray();
            }
            catch (Exception ex)
            {
                Plugin.Log.Error($"Malformed config for malfunction condition: {key}={value} {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Checks run by priority: dead, missing or unequipped required item, interior, open map, then
    /// radar contents.
    /// </summary>
    private void CheckViewMode(bool isShipOrMount)
    {
        if (Player.m_localPlayer.IsDead())
        {
            _viewMode = CompassConstants.ViewMode.None;
            return;
        }

        if (Configs.CraftToUse.Value)
        {
            if (_inventoryItem == null || (Configs.EquipToUse.Value && !_inventoryItem.IsEquipped()))
            {
                _viewMode = CompassConstants.ViewMode.None;
                return;
            }
        }

        if (InDungeon)
        {
            _viewMode = Configs.AllowInDungeon.Value ? SmallOrLarge : CompassConstants.ViewMode.None;
            return;
        }

        if (Minimap.IsOpen())
        {
            _viewMode = CompassConstants.ViewMode.Small;
            return;
        }

        // Shown again at once; the empty radar delay is for shrinking a large compass
        if (_viewMode == CompassConstants.ViewMode.None)
            _viewMode = SmallOrLarge;

        // While steering or riding with ZenMap loaded, one pin is still counted as an empty radar.
        var minPinCount = isShipOrMount && Plugin.IsZenMapLoaded ? 1 : 0;

        // On the first empty frame the timestamp is set; after more than ShrinkDelayWhenEmpty
        // seconds of continuous emptiness the mode returns to SmallOrLarge, while any pin above
        // the minimum switches to Large at once and restarts the timer.
        if (_radarPinCount <= minPinCount)
        {
            if (_isRadarEmptyForDuration)
            {
                if (Time.timeAsDouble - _radarEmptyTimestamp > CompassConstants.ShrinkDelayWhenEmpty)
                    _viewMode = SmallOrLarge;
            }
            else
            {
                _isRadarEmptyForDuration = true;
                _radarEmptyTimestamp = Time.timeAsDouble;
            }
        }
        else
        {
            _isRadarEmptyForDuration = false;
            _viewMode = CompassConstants.ViewMode.Large;
        }
    }

    private void UpdateRotation(bool isShipCaptain)
    {
        CompassConstants.Orientation orientation;

        // With crafting required, the item type chooses between the compass and sunstone rotation
        // settings.
        if (Configs.CraftToUse.Value)
        {
            var configCompass = Configs.AllowCompass(Configs.Rotating.Value)
                ? CompassConstants.Orientation.Rotating
                : CompassConstants.Orientation.Fixed;

            var configSunstone = Configs.AllowSunstone(Configs.Rotating.Value)
                ? CompassConstants.Orientation.Rotating
                : CompassConstants.Orientation.Fixed;

            orientation = CompassItem.IsCompass(_inventoryItem) ? configCompass : configSunstone;
        }
        else
        {
            orientation = Configs.AllowCompass(Configs.Rotating.Value)
                ? CompassConstants.Orientation.Rotating
                : CompassConstants.Orientation.Fixed;
        }

        var m = Minimap.instance;
        // Radar range scales the zoom, for example 50 percent gives 0.005 × 50 / 100 = 0.0025;
        // both zoom limits get this value so the small map stays fixed.
        m.m_minZoom = CompassConstants.RadarRange * Configs.RadarRangePercent.Value / 100;
        m.m_smallZoom = Minimap.instance.m_minZoom;

        var cameraAngles = Camera.current.transform.rotation.eulerAngles;
        var playerAngles = Player.m_localPlayer.transform.rotation.eulerAngles;

        // Captaining a ship forces a rotating dial.
        var activeOrientation = isShipCaptain
            ? CompassConstants.Orientation.Rotating
            : orientation;

        switch (activeOrientation)
        {
            // North stays up and the arrows turn by the negated yaw, since UI Z rotation runs
            // opposite to world yaw; a camera yaw of 90 puts the looking arrow at -90.
            case CompassConstants.Orientation.Fixed:
                _northAngle = 0;
                _lookingAngle = -cameraAngles.y;
                _headingAngle = -playerAngles.y;
                break;
            // The dial turns with the camera, the looking arrow stays on top, and heading is the
            // difference: camera 90 and player 60 give 30.
            case CompassConstants.Orientation.Rotating:
                _northAngle = cameraAngles.y;
                _lookingAngle = 0;
                _headingAngle = cameraAngles.y - playerAngles.y;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(orientation), orientation, "Orientation unknown");
        }

        // Rotating the small map also turns its pins; UpdateRadar resets each pin's rotation so
        // icons stay upright.
        SmallMap.eulerAngles = North;
        _looking.transform.eulerAngles = Looking;
        _ship.transform.eulerAngles = Heading;

        if (!_isMalfunction)
        {
            _needle.transform.eulerAngles = North;
            _heading.transform.eulerAngles = Heading;
            return;
        }

        // Offsets start at zero when the malfunction begins, then swing up to 360 degrees, the
        // needle with a period of about 25 seconds and the heading about 12.6 seconds in the
        // opposite direction.
        var malfunctionAmt = (float)(Time.timeAsDouble - _malfunctionTime);
        var needleAngle = _northAngle - Mathf.Sin(malfunctionAmt * 0.25f) * 360;
        var headingAngle = _headingAngle - Mathf.Sin(malfunctionAmt * -0.5f) * 360;
        _needle.transform.eulerAngles = new Vector3(0, 0, needleAngle);
        _heading.transform.eulerAngles = new Vector3(0, 0, headingAngle);
    }

    private void UpdateSunPosition()
    {
        void AdjustAmbiance(Color targetColor)
        {
            Plugin.Log.Info("Adjusting ambiance");

            var duration = EnvMan.instance.m_transitionDuration;
            _ringImage.CrossFadeColor(targetColor, duration, false, false);
            _lookingImage.CrossFadeColor(targetColor, duration, false, false);
        }

        bool isDaylight = EnvMan.IsDaylight();
        bool inInterior = Player.m_localPlayer.InInterior();

        // Sun tracking is off indoors; at night or in dark weather further item settings must also
        // allow it.
        var isSun = Configs.AllowForItem(Configs.TrackSun.Value, _inventoryItem) && !inInterior;
        if (isSun)
        {
            if (EnvMan.IsNight())
                isSun = Configs.AllowForItem(Configs.TrackSunAtNight.Value, _inventoryItem);
            else if (!isDaylight)
                isSun = Configs.AllowForItem(Configs.TrackSunInDarkEnv.Value, _inventoryItem);
        }

        if (isSun)
        {
            _ringImage.overrideSprite = _ringSun;
            // Day fraction 0 to 1 maps to 0 to -360 degrees, so midday at 0.5 gives -180.
            var amt = EnvMan.instance.GetDayFraction() * -360;

            // Subtracting the parent's world angle keeps the ring's world angle at the time of day
            // however the dial turns; otherwise a malfunction adds a swing of up to 180 degrees
            // with a period of about 157 seconds.
            if (Configs.AllowForItem(Configs.RotatingSunRingIsTime.Value, _inventoryItem))
                amt -= _ring.transform.parent.eulerAngles.z;
            else if (_isMalfunction)
                amt -= (float)(Math.Sin((Time.timeAsDouble - _malfunctionTime) * 0.04) * 180);

            _ring.transform.localEulerAngles = new Vector3(0, 0, amt);
        }
        else
            _ringImage.overrideSprite = null;

        // Fades to white outdoors in daylight and to blue when dark or indoors, over the
        // environment transition duration.
        if (_isDarkMode && isDaylight && !inInterior)
        {
            AdjustAmbiance(Color.white);

            _isDarkMode = false;
        }

        if (!_isDarkMode && (!isDaylight || inInterior))
        {
            AdjustAmbiance(new Color32(0, 127, 255, 255));

            _isDarkMode = true;
        }
    }

    private void UpdateWindVisibility(bool isShipCaptain)
    {
        var canSeeWindIndicator = Configs.AllowForItem(Configs.TrackWind.Value, _inventoryItem);
        // The captain always sees the wind icon; others need the item setting, a visible compass,
        // an outdoor location and a compass without malfunction.
        var visible = isShipCaptain || (canSeeWindIndicator && _viewMode != CompassConstants.ViewMode.None && !InDungeon
                                        && !IsCompassMalfunction);

        _windIcon.enabled = visible;
        _windRing.gameObject.SetActive(isShipCaptain);
        _ring.gameObject.SetActive(!isShipCaptain);
    }

    private void UpdateStatusEffectsPosition()
    {
        if (!Configs.RepositionStatusEffects.Value) return;

        // 84 is the compass radius in local units; with root scale 2, ScaleFactor 1 and offset 70,
        // the list sits 2 × 84 + 70 = 238 units left of the compass centre.
        float halfCompassSize = 84 * Zen.Lib.UI.ScaleFactor;
        float hudOffset = CompassConstants.StatusEffectHudOffset * Zen.Lib.UI.ScaleFactor;

        var root = _root.transform;
        var hudLoc = Hud.instance.m_statusEffectListRoot;
        var loc = hudLoc.position;

        loc.x = root.position.x - root.localScale.x * halfCompassSize - hudOffset;
        hudLoc.position = loc;
    }

    private static void UpdateShipPowerIndicatorPosition()
    {
        if (!Configs.RepositionShipPowerIndicator.Value) return;

        // Places the ship controls right of the wind indicator by 100 units times UI scale and
        // display scale.
        float hudOffset = CompassConstants.ShipPowerHudOffset * Zen.Lib.UI.ScaleFactor * Configs.DisplayScale.Value;

        var hudLoc = Hud.instance.m_shipControlsRoot.transform;
        var loc = hudLoc.position;

        loc.x = Hud.instance.m_shipWindIndicatorRoot.position.x + hudOffset;
        hudLoc.position = loc;
    }

    private void UpdateShipIndicator(bool isShipCaptain)
    {
        // The HUD's own ship icon shows only when the captain's compass is hidden; otherwise the
        // copy inside the compass is used, and neither shows when not captaining.
        _shipIndicatorOver.enabled = isShipCaptain && _viewMode == CompassConstants.ViewMode.None;
        _shipIndicatorUnder.enabled = isShipCaptain && !_shipIndicatorOver.enabled;
        Hud.instance.m_shipControlsRoot.SetActive(isShipCaptain);
    }

    /// <summary>
    /// Radar is off at zero range, during a malfunction or indoors; otherwise every pin is reset to
    /// unit scale and upright, and pins within ScanRadius of the centre are counted.
    /// </summary>
    private void UpdateRadar()
    {
        var pinParent = Minimap.instance.m_pinRootSmall;
        var enableRadar = Configs.RadarRangePercent.Value > 0 && !_isMalfunction && !InDungeon;
        _radarPinCount = 0;

        pinParent.gameObject.SetActive(enableRadar);

        if (!enableRadar)
            return;

        foreach (RectTransform pin in pinParent)
        {
            pin.localScale = Vector3.one * CompassConstants.PinScale;
            pin.rotation = Quaternion.identity;

            if (((Vector2)pin.localPosition).magnitude < CompassConstants.ScanRadius)
                _radarPinCount++;
        }
    }

    private static void UpdateConfigScale()
    {
        Minimap.instance.m_smallRoot.transform.localScale = Vector3.one * Configs.DisplayScale.Value;
        Hud.instance.m_shipHudRoot.transform.localScale = Vector3.one * Configs.DisplayScale.Value;
        // Inverse scale, for example a display scale of 2 gives 0.5.
        Hud.instance.m_shipControlsRoot.transform.localScale = Vector3.one / Configs.DisplayScale.Value;
    }

    /// <summary>
    /// None and Small shrink the compass while Large expands it; None also hides the small root.
    /// </summary>
    private void UpdateViewScale()
    {
        switch (_viewMode)
        {
            case CompassConstants.ViewMode.None:
                ShrinkCompass(CompassConstants.ShrinkScale);
                SetVisible(false);
                break;
            case CompassConstants.ViewMode.Small:
                ShrinkCompass(CompassConstants.ShrinkScale);
                SetVisible(true);
                break;
            case CompassConstants.ViewMode.Large:
                ExpandCompass(CompassConstants.CompassScale);
                SetVisible(true);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(_viewMode), _viewMode, "ViewMode Unknown");
        }
    }

    /// <summary>
    /// Runs every frame until the root scale is within AnimErrMargin of the target, then stops
    /// moving anything.
    /// </summary>
    private void ShrinkCompass(float scale)
    {
        var currentScale = _root.transform.localScale;
        _isRadarShrunk = currentScale.x <= scale + CompassConstants.AnimErrMargin;

        if (_isRadarShrunk) return;

        SmallMap.localPosition = SmallMap.localPosition.SmoothMove(CompassConstants.PositionShrink);

        _root.transform.localScale = currentScale.SmoothScale(scale);

        var windTransform = _windIcon.transform;
        // With ShrinkScale 1 the wind icon heads toward 0.7.
        windTransform.localScale = windTransform.localScale.SmoothScale(scale - 0.3f);
    }

    private void ExpandCompass(float scale)
    {
        var currentScale = _root.transform.localScale;
        _isRadarExpanded = currentScale.x >= scale - CompassConstants.AnimErrMargin;

        if (_isRadarExpanded) return;

        SmallMap.localPosition = SmallMap.localPosition.SmoothMove(CompassConstants.PositionInit);

        _root.transform.localScale = currentScale.SmoothScale(scale);

        var windTransform = _windIcon.transform;
        // With CompassScale 2 the wind icon heads toward 0.5.
        windTransform.localScale = windTransform.localScale.SmoothScale(1 / scale);
    }

    private void SetVisible(bool isVisible)
    {
        Minimap.instance.m_smallRoot.SetActive(isVisible);

        // Parts are updated only while visible.
        if (!isVisible) return;

        AdjustParts();
    }

    private void AdjustParts()
    {
        _heading.SetActive(Configs.AllowForItem(Configs.ShowHeading.Value, _inventoryItem));
        // The needle needs a compass, or no crafting requirement, and ShowNorthArrow.
        _needle.SetActive(IsCompass && Configs.ShowNorthArrow.Value);

        var configShowCameraDir = Configs.AllowForItem(Configs.ShowCameraDir.Value, _inventoryItem);
        _looking.SetActive(configShowCameraDir && !IsCompassMalfunction);
    }

    private static GameObject LoadCompassImage(string resourceName, GameObject parent)
    {
        // Names the object after the file without its extension and keeps its local transform
        // under the parent.
        var obj = new GameObject(resourceName.Replace(".png", ""));
        obj.transform.SetParent(parent.transform, false);
        obj.AddComponent<Image>().sprite = LoadSpriteFromResource(Plugin.Instance, resourceName);
        return obj;
    }

    private bool IsCompassMalfunction => IsCompass && _isMalfunction;
    private bool IsSunstoneMalfunction => IsSunstone && _isMalfunction;
    private static bool InDungeon => Player.m_localPlayer.InInterior();
    private static CompassConstants.ViewMode SmallOrLarge => Configs.ShrinkWhenEmpty.Value
        ? CompassConstants.ViewMode.Small
        : CompassConstants.ViewMode.Large;
}
