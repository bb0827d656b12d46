/*
 * Environment names the mod compares against, grouped as constants under Weather.
 */
namespace ZenCompass;

internal static class GameConstants
{
    // Valheim's environment names
    internal static class Weather
    {
        internal const string MountainBlizzard = "SnowStorm";
        internal const string ThunderStorm = "ThunderStorm";
        internal const string ClearThunderStorm = "nofogts";
    }
}
