/*
 * Sets weather, biome, time of day, interiors and god mode through typed commands, then reads back
 * the compass fields that depend on them.
 */
using System.Linq;
using Xunit;

namespace ZenCompass.Tests;

// Weather and sky: malfunctions, the sun ring and night colours, wind and ship indicators, the ship power indicator
public class WeatherTests
{
    // "ok" or "broken" (needle off north, no radar, no camera direction, no wind)
    private static string[] States(GameRun game) => game.Shows.Select(s =>
        (s["needle"] == s["north"], $"{s["radar"]} {s["parts"]} {s["wind"]}") switch
        {
            (true, "on needle,heading,looking True") => "ok",
            (false, "off needle,heading False") => "broken",
            var other => other.ToString(),
        }).ToArray();

    [Fact]
    public void BlizzardBreaksTheCompassAfterTheDelayAndLeavingMendsItButNotInGodMode()
    {
        var game = new GameRun().Run("give ZenCompass", "equip ZenCompass", "pin 0 20", "set Behavior/Malfunction Transition Delay=3",
            "weather SnowStorm", "wait 1", "show", "wait 5", "show", "weather Clear", "wait 1", "show", "wait 5", "show",
            "god on", "weather SnowStorm", "wait 6", "show");

        // With a delay of 3 the storm has no effect after 1 second but breaks the compass by 6
        // seconds, clear weather mends it only after the same delay, and god mode keeps it working
        // through the storm.
        Assert.Equal(["ok", "broken", "broken", "ok", "ok"], States(game));
    }

    [Fact]
    public void MalformedConditionIsLoggedTheOthersApplyAndTheItemSettingDecides()
    {
        var game = new GameRun().Run("give ZenSunstone", "equip ZenSunstone", "set Behavior/Malfunction Transition Delay=0",
            "set Behavior/Malfunction Conditions=Foo:All, Mountain:Bogus, DeepNorth:All", "biome DeepNorth", "wait 3", "show",
            "set Behavior/Malfunction=Compass", "wait 3", "show");

        // Foo is no biome and Bogus is no weather, so both are logged and skipped while
        // DeepNorth:All still breaks the sunstone; once Malfunction is set to Compass, the
        // sunstone keeps its radar.
        Assert.Equal(["off", "on"], game.Shows.Select(s => s["radar"]));
        Assert.Contains("Malformed config for malfunction condition: Foo=All", game.Log);
        Assert.Contains("Malformed config for malfunction condition: Mountain=Bogus Invalid weather", game.Log);
    }

    [Fact]
    public void SunRingFollowsTheDayWhereTheItemCanSeeTheSunAndDarkTurnsItBlue()
    {
        var game = new GameRun().Run("give ZenSunstone", "equip ZenSunstone", "look 30", "time 0.375", "wait 1", "show",
            "time 0.1", "wait 1", "show", "time 0.5", "weather Crypt", "wait 1", "show", "weather Clear", "interior on", "wait 1", "show",
            "interior off", "wait 1", "show", "give ZenCompass", "equip ZenCompass", "set Appearance/Rotating=Compass, Sunstone", "time 0.9", "wait 1", "show");

        // At night and indoors the ring turns plain but keeps its last angle, and the colour
        // follows darkness, so Crypt weather at noon gives a blue sun ring.
        Assert.Equal(["sun 255.0 255,255,255", "plain 255.0 0,127,255", "sun 210.0 0,127,255", "plain 210.0 0,127,255", "sun 210.0 255,255,255",
            "sun 36.0 0,127,255"], game.Shows.Select(s => $"{s["ring"]} {s["ringAngle"]} {s["ringColor"]}"));
        Assert.Equal(7, game.Log.Split("Adjusting ambiance").Length - 1); // once a change of colour
    }

    [Fact]
    public void WindFollowsTheSettingAndSteeringAShipShowsWindRingShipAndControls()
    {
        var game = new GameRun().Run("give ZenCompass", "equip ZenCompass", "set Appearance/Track Wind=Sunstone", "wait 1", "show",
            "ship captain", "wait 1", "show", "unequip ZenCompass", "wait 1", "show");

        // With Track Wind set to Sunstone, an equipped compass shows no wind until the player
        // steers a ship; the ship is then drawn under the compass, and over it once no item is
        // equipped.
        Assert.Equal(["False False False False False", "True True True False True", "True True False True True"],
            game.Shows.Select(s => $"{s["wind"]} {s["windRing"]} {s["shipUnder"]} {s["shipOver"]} {s["shipControls"]}"));
    }

    [Fact]
    public void ShipPowerIndicatorSitsRightOfTheWheelUnlessTurnedOff()
    {
        var moved = new GameRun().Run("set Appearance/Display Scale=2", "wait 1", "show").Shows[0];
        // The second start reads the Reposition setting from the config file that the first one
        // saved.
        var kept = new GameRun().Run("set Compatibility/Reposition Ship Power Indicator=False").Run("show").Shows[0];

        // The wheel is at x 700 on the stand-in HUD; the controls go 100 right of it, times the display scale
        Assert.Equal("900.0", moved["shipControlsX"]);
        Assert.Equal("700.0", kept["shipControlsX"]);
    }
}
