/*
 * Checks the recipes, the inventory and the death handling of the compass and the sunstone by
 * reading the recipe and item lines the game prints.
 */
using System.Linq;
using Xunit;

namespace ZenCompass.Tests;

// The navigation items, their recipes from the settings, and what a death does to them
public class ItemTests
{
    [Fact]
    public void RecipesFollowTheirSettingsWhileRunning()
    {
        var game = new GameRun().Run("recipes", "set Crafting/Item Compass - Station=Workbench", "set Crafting/Item Compass - Station Level=5",
            "set Crafting/Item Compass - Materials=ZenSunstone:1, Obsidian:3, Unobtainium:2", "set Crafting/Item Sunstone - Enabled=False", "recipes");

        // Workbench becomes piece_workbench, the unknown Unobtainium is dropped from the needs and
        // logged, and the disabled sunstone has no recipe in the second listing.
        Assert.Equal([
            "recipe ZenCompass station=piece_artisanstation level=1 needs=ZenSunstone:1,FineWood:4,Crystal:2,IronNails:1",
            "recipe ZenSunstone station=piece_stonecutter level=1 needs=Ruby:1",
            "recipe ZenCompass station=piece_workbench level=5 needs=ZenSunstone:1,Obsidian:3"], game.Lines("recipe "));
        Assert.Contains("Unknown item in materials: Unobtainium", game.Log);
    }

    [Fact]
    public void ItemsAreUtilitiesToEquipOrMiscAndCraftToUseOffRemovesTheRecipesUntilOn()
    {
        var game = new GameRun().Run("give ZenCompass", "give ZenSunstone", "inventory", "set Crafting/Equip To Use=False", "inventory",
            "set Crafting/Craft To Use=False", "recipes", "set Crafting/Craft To Use=True", "recipes");

        // Turning Equip To Use off changes both items from Utility to Misc.
        Assert.Equal([
            "item ZenCompass equipped=False type=Utility weight=0.3", "item ZenSunstone equipped=False type=Utility weight=0.3",
            "item ZenCompass equipped=False type=Misc weight=0.3", "item ZenSunstone equipped=False type=Misc weight=0.3"], game.Lines("item "));
        Assert.Equal(2, game.Lines("recipe ").Length); // Only after Craft To Use is back on
    }

    // The inventory after the death, then after looting the tombstone
    [Theory]
    [InlineData("Tombstone", "ZenCompass Ruby")]
    [InlineData("Keep", "ZenCompass ZenCompass Ruby")]
    [InlineData("Destroy", "Ruby")]
    public void PlayerDeathRuleDecidesWhereTheItemGoes(string rule, string inventories)
    {
        var game = new GameRun().Run($"set Crafting/Player Death={rule}", "give ZenCompass", "give Ruby", "die", "inventory", "loot", "inventory");

        // Keeps only the item name from each item line of both inventories: with Keep the compass
        // survives the death and is listed twice, with Tombstone it comes back only through
        // looting, and with Destroy only the Ruby returns.
        Assert.Equal(inventories, string.Join(" ", game.Lines("item ").Select(l => l.Split(' ')[1])));
    }
}
