/*
 * Checks what a first start writes to the config file and that an edited file is read back at the
 * next start.
 */
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using Xunit;

namespace ZenCompass.Tests;

public class StartTests
{
    [Fact]
    public void PluginLoadsWritesEverySettingAndShowsAnEquippedCompass()
    {
        var game = new GameRun().Run("show", "give ZenCompass", "equip ZenCompass", "wait 2", "show");

        Assert.Equal(["False", "True"], game.Shows.Select(s => s["visible"]));
        // Counts the ConfigEntry fields of the plug-in's Configs class by reflection, so each must
        // appear in the file as exactly one name = value line.
        var settings = System.Type.GetType("ZenCompass.Configs, ZenCompass")!.GetFields()
            .Count(f => f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(ConfigEntry<>));
        var cfg = File.ReadAllLines(game.ConfigFile);
        Assert.Equal(settings, cfg.Count(l => !l.StartsWith('#') && l.Contains(" = ")));
        Assert.Equal(["[Appearance]", "[Behavior]", "[Crafting]", "[Death Pins]", "[Compatibility]"], cfg.Where(l => l.StartsWith('[')));
    }

    [Fact]
    public void ValueEditedInTheConfigFileIsUsedAtTheNextStart()
    {
        var game = new GameRun().Run("show");
        File.WriteAllText(game.ConfigFile, File.ReadAllText(game.ConfigFile).Replace("Display Scale = 1", "Display Scale = 1.5"));

        // The second Run reuses the same folder, so it reads the edited file and leaves the value
        // unchanged.
        Assert.Equal("1.5", game.Run("give ZenCompass", "equip ZenCompass", "wait 1", "show").Shows.Last()["displayScale"]);
        Assert.Contains("Display Scale = 1.5", File.ReadAllText(game.ConfigFile));
    }
}
