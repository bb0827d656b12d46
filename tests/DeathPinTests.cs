using System.IO;
using BepInEx;
using Xunit;

namespace ZenCompass.Tests;

// A plug-in with ZenMap's GUID, for the runs where ZenMap is loaded
[BepInPlugin("ZenDragon.ZenMap", "ZenMap", "1.0.0")]
public class ZenMapPlugin : BaseUnityPlugin;

// Death pins: removed when the tombstone goes, on an empty death, and by the force-remove key
public class DeathPinTests
{
    [Theory]
    [InlineData("True", false, "pin Icon3 2 0")]
    [InlineData("False", false, "pin Icon3 2 0|pin Death 0 0")]
    [InlineData("True", true, "pin Icon3 2 0|pin Death 0 0")]
    public void DeathPinGoesWithTheLootedTombstoneUnlessOffOrLeftToZenMap(string autoRemove, bool zenMap, string pins)
    {
        var game = new GameRun();
        // The plug-in must be in the game's plugins folder before the run, so that BepInEx finds a
        // plug-in with ZenMap's GUID.
        var plugins = Directory.CreateDirectory(Path.Combine(game.Folder, "BepInEx", "plugins")).FullName;
        if (zenMap) File.Copy(typeof(ZenMapPlugin).Assembly.Location, Path.Combine(plugins, "ZenMap.dll"));

        // The tombstone holds the Ruby, so the Death pin survives the first "pins" and is tested
        // again only after looting.
        game.Run($"set Death Pins/Auto Remove Death Pin={autoRemove}", "give Ruby", "pin 2 0 Icon3", "die", "wait 1", "pins", "loot", "wait 1", "pins");

        // The pin stays while the tombstone holds items
        Assert.Equal("pin Icon3 2 0|pin Death 0 0|" + pins, string.Join("|", game.Lines("pin ")));
        Assert.Equal(zenMap, game.Log.Contains("ZenMap is handling death pin cleanup"));
    }

    [Fact]
    public void EmptyDeathLeavesNoTombstoneAndNoPin()
    {
        var game = new GameRun().Run("die", "loot", "pins");

        // The stub's OnDeath adds a Death pin even with an empty inventory, so an empty pin list
        // means the mod took it away.
        Assert.Contains("error: loot: no tombstone", game.Output);
        Assert.Empty(game.Lines("pin "));
    }

    [Fact]
    public void ForceRemoveKeyRemovesTheDeathPinNearThePlayerOnly()
    {
        var game = new GameRun().Run("pin 3 0 Death", "pin 50 50 Death", "pin 4 0 Icon0", "key Delete", "pins", "key Delete", "pins");

        // The first Delete removes only the Death pin at 3,0 near the player. It keeps the far
        // Death pin and the Icon0 pin at 4,0, and the second press finds nothing near, so nothing
        // changes.
        Assert.Equal(["pin Death 50 50", "pin Icon0 4 0", "pin Death 50 50", "pin Icon0 4 0"], game.Lines("pin "));
    }
}
