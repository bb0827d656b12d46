/*
 * Drives the game through GameRun with typed commands and compares the key=value fields of each
 * show line with the compass's expected state. Each fact starts fresh game processes in a new
 * folder, so settings made in one fact never reach another. The assertions list the expected
 * values in the order the show commands ran.
 */
using System.Linq;
using Xunit;

namespace ZenCompass.Tests;

// The compass on the HUD: item rules, orientation, radar and view size, dungeon, scale, death and unload
public class CompassTests
{
    /// <summary>
    /// Joins the chosen keys of each show line with spaces, one string per show, so a whole
    /// sequence can be compared at once; a show line without one of the keys throws.
    /// </summary>
    private static string[] Values(GameRun game, params string[] keys) =>
        game.Shows.Select(show => string.Join(" ", keys.Select(key => show[key]))).ToArray();

    [Fact]
    public void ShownWhileANavigationItemIsEquippedTheEquippedOneFirst()
    {
        var game = new GameRun().Run("give ZenCompass", "give ZenSunstone", "wait 1", "show", "equip ZenSunstone", "wait 1", "show",
            "unequip ZenSunstone", "wait 1", "show", "equip ZenCompass", "wait 1", "show", "remove ZenCompass", "wait 1", "show");

        Assert.Equal(["False", "True looking", "False", "True needle,heading,looking", "False"],
            game.Shows.Select(s => s["visible"] == "True" ? "True " + s["parts"] : "False"));
    }

    [Fact]
    public void WithoutEquipToUseTheItemIsEnoughAndWithoutCraftToUseNoneIsNeeded()
    {
        var game = new GameRun().Run("set Crafting/Equip To Use=False", "give ZenSunstone", "wait 1", "show", "give ZenCompass", "wait 1", "show",
            "set Crafting/Craft To Use=False", "remove ZenSunstone", "remove ZenCompass", "wait 1", "show");

        Assert.Equal(["True looking", "True needle,heading,looking", "True needle,heading,looking"], Values(game, "visible", "parts"));
    }

    [Fact]
    public void CompassIsFixedSunstoneRotatesAndSteeringAShipRotates()
    {
        var game = new GameRun().Run("give ZenCompass", "equip ZenCompass", "face 90", "look 30", "wait 1", "show", "ship captain", "wait 1", "show",
            "ship off", "give ZenSunstone", "equip ZenSunstone", "wait 1", "show", "set Appearance/Rotating=None", "wait 1", "show");

        // Facing 90 and looking 30, the fixed compass keeps north at 0, looking at 360 − 30 = 330
        // and heading at 360 − 90 = 270, while a rotating one shifts all three by 30, giving 30, 0
        // and 300.
        Assert.Equal(["0.0 330.0 270.0", "30.0 0.0 300.0", "30.0 0.0 300.0", "0.0 330.0 270.0"], Values(game, "north", "looking", "heading"));
    }

    [Fact]
    public void RadarRangeAndPinsSetTheViewSize()
    {
        var game = new GameRun().Run("give ZenCompass", "equip ZenCompass", "pin 0 90", "pin 0 150", "wait 1", "show",
            "set Behavior/Radar Range Percent=300", "wait 1", "show", "map open", "wait 1", "show", "map close",
            "set Behavior/Radar Range Percent=0", "wait 1", "show", "wait 5", "show", "set Behavior/Shrink When Empty=False", "wait 1", "show");

        // The pins lie 90 and 150 away: the default range finds one and 300 percent finds both, an
        // open map drops the scale to 1, range 0 turns the radar off, five seconds with nothing
        // shown shrink it, and turning Shrink When Empty off brings 2 back.
        Assert.Equal(["on 1 2.0", "on 2 2.0", "on 2 1.0", "off 0 2.0", "off 0 1.0", "off 0 2.0"], Values(game, "radar", "radarPins", "scale"));
    }

    [Fact]
    public void InsideOnlyWhenAllowedAndWithoutRadar()
    {
        var game = new GameRun().Run("give ZenCompass", "equip ZenCompass", "interior on", "wait 1", "show",
            "set Behavior/Allow In Dungeon=True", "wait 1", "show");

        Assert.Equal(["False off", "True off"], Values(game, "visible", "radar"));
    }

    [Fact]
    public void DisplayScaleScalesTheMapAndStatusEffectsSitLeftOfTheCompass()
    {
        var game = new GameRun().Run("give ZenCompass", "equip ZenCompass", "pin 0 10", "set Appearance/Display Scale=2", "wait 2", "show");
        var moved = game.Shows[0];
        // The setting is made in one process and shown in a second one started in the same folder,
        // so it reaches the show only through the saved config file.
        var kept = new GameRun().Run("set Compatibility/Resposition Status Effects=False").Run("show").Shows[0];

        Assert.Equal("2.0 2.0", $"{moved["displayScale"]} {moved["scale"]}");
        // The compass's centre is at 860 - 2 * 138.6 on the stand-in HUD: less its half width (84 at scale 2) and the offset (70)
        Assert.InRange(float.Parse(moved["statusX"]), 344.8f - 2, 344.8f + 2);
        Assert.Equal("700.0", kept["statusX"]);
    }

    [Fact]
    public void DeadPlayerHasNoCompass()
    {
        var game = new GameRun().Run("set Crafting/Craft To Use=False", "wait 1", "show", "die", "wait 1", "show", "respawn", "wait 1", "show");

        Assert.Equal(["True", "False", "True"], Values(game, "visible"));
    }

    [Fact]
    public void UnloadPutsThePinRootBackAndRemovesTheCompass()
    {
        var game = new GameRun().Run("interior on", "wait 1", "show", "unload", "show");

        Assert.Equal("off", game.Shows[0]["radar"]);
        // Only the show after unload prints a line starting compass=, and that line reports the
        // radar on again although the interior had turned it off.
        Assert.Equal("compass=none pinRoot=map radar=on", game.Lines("compass=").Single());
    }
}
