// Stand-in for Jotunn's managers (Jotunn.Managers): items and recipes registered with the game, stations found by name.
using System;
using Jotunn.Configs;
using Jotunn.Entities;

namespace Jotunn.Managers;

public class ItemManager
{
    public static ItemManager Instance { get; } = new();

    public bool AddItem(CustomItem customItem)
    {
        // Registers at once, whereas Jotunn defers registration until ObjectDB awakes.
        ZNetScene.instance.m_prefabs.Add(customItem.ItemPrefab);
        ObjectDB.instance.m_items.Add(customItem.ItemPrefab);
        return AddRecipe(customItem.Recipe);
    }

    public bool AddRecipe(CustomRecipe recipe)
    {
        if (ObjectDB.instance.m_recipes.Contains(recipe.Recipe)) return false;
        ObjectDB.instance.m_recipes.Add(recipe.Recipe);
        return true;
    }

    public bool RemoveRecipe(CustomRecipe recipe) => ObjectDB.instance.m_recipes.Remove(recipe.Recipe);
}

public class PrefabManager
{
    public static PrefabManager Instance { get; } = new();
    public static event Action OnVanillaPrefabsAvailable;

    // Stand-in only: Jotunn raises this once the game's prefabs are loaded; here stubs/Game calls it
    public static void VanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

    public CraftingStation GetCraftingStation(string name) =>
        ZNetScene.instance.GetPrefab(CraftingStations.GetInternalName(name))?.GetComponent<CraftingStation>();
}
