// Stand-in for Jotunn's custom entities (Jotunn.Entities): an item copied from a vanilla prefab, with its recipe.
using System.Linq;
using Jotunn.Configs;
using Jotunn.Managers;
using Object = UnityEngine.Object;

namespace Jotunn.Entities;

public class CustomRecipe(Recipe recipe)
{
    public Recipe Recipe { get; } = recipe;
}

public class CustomItem
{
    public UnityEngine.GameObject ItemPrefab { get; }
    public ItemDrop ItemDrop { get; }
    public CustomRecipe Recipe { get; }

    public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
    {
        // The copy is made with a plain Instantiate, whereas Jotunn clones through PrefabManager
        // and keeps the copy under its own inactive holder object.
        ItemPrefab = Object.Instantiate(ZNetScene.instance.GetPrefab(basePrefabName));
        ItemPrefab.name = name;
        ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
        ItemDrop.m_itemData.m_dropPrefab = ItemPrefab;

        var shared = ItemDrop.m_itemData.m_shared;
        shared.m_name = itemConfig.Name;
        shared.m_weight = itemConfig.Weight;
        if (itemConfig.Icons != null) shared.m_icons = itemConfig.Icons;

        // Materials not known yet are left out here
        Recipe = new CustomRecipe(new Recipe
        {
            name = "Recipe_" + name,
            m_item = ItemDrop,
            m_craftingStation = PrefabManager.Instance.GetCraftingStation(itemConfig.CraftingStation),
            m_minStationLevel = itemConfig.MinStationLevel,
            m_resources = itemConfig.Requirements
                .Select(r => new Piece.Requirement { m_resItem = ObjectDB.instance.GetItemPrefab(r.Item)?.GetComponent<ItemDrop>(), m_amount = r.Amount })
                .Where(r => r.m_resItem).ToArray(),
        });
    }
}
