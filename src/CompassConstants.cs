/*
 * Numbers shared by the compass: animation tolerance, view modes, dial positions, HUD offsets,
 * minimap render scale, radar settings and dial orientations.
 */
using UnityEngine;

namespace ZenCompass;

internal static class CompassConstants
{
    #region Compass

    internal const float AnimTime = 0.05f;
    internal const float AnimErrMargin = .005f;
    internal const float ShrinkScale = 1;
    internal const double ShrinkDelayWhenEmpty = 5; // Seconds

    internal enum ViewMode
    {
        None,
        Small,
        Large
    }

    private const float Margin = 15f;

    /// <summary>
    /// With Margin 15 and RenderScale 1.4, PositionInit is (-84 - 15) × 1.4 = -138.6 on each axis,
    /// and PositionShrink is -138.6 × 0.4 = -55.44.
    /// </summary>
    internal static readonly Vector2 PositionInit = Vector2.one * ((-84f - Margin) * RenderScale);
    internal static readonly Vector2 PositionShrink = PositionInit * (RenderScale - ShrinkScale);

    internal const float StatusEffectHudOffset = 70f;
    internal const float ShipPowerHudOffset = 100f; // Right of the wheel's centre

    #endregion

    #region Minimap

    internal const float RenderScale = 1.4f;
    internal const float CompassScale = 2f;
    internal const float PinScale = 1;
    /// <summary>
    /// Multiplied by the radar range percentage to give the minimap zoom.
    /// </summary>
    internal const float RadarRange = 0.005f;
    /// <summary>
    /// Pins closer than this, in local units, count toward the radar.
    /// </summary>
    internal const float ScanRadius = 84;

    internal enum Orientation
    {
        Fixed,
        Rotating
    }

    #endregion
}
