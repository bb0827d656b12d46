/*
 * Turns a direction into a yaw angle and eases a vector toward a target or a uniform scale with
 * one SmoothDamp step over CompassConstants.AnimTime.
 */
using UnityEngine;

namespace ZenCompass;
/// <summary>
/// Vector helpers for yaw and smoothed movement
/// </summary>
internal static class Extensions
{
    internal static float Yaw(this Vector3 v) => Utils.YawFromDirection(v);

    public static Vector3 SmoothScale(this Vector3 v, float scale) => SmoothMove(v, Vector3.one * scale);
    public static Vector3 SmoothMove(this Vector3 orig, Vector3 target)
    {
        // Velocity starts at zero on every call, so no speed carries over between calls.
        var velocity = Vector3.zero;
        return Vector3.SmoothDamp(orig, target, ref velocity, CompassConstants.AnimTime);
    }
}
