// Stand-in for the maker's library Zen.Lib (namespace Zen.Lib), written here from its callers in src/:
// embedded sprites, prefab look-ups, the GUI scale and small helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using Jotunn.Entities;
using UnityEngine;

namespace Zen.Lib;

public static class AssetIO
{
    // A sprite for an image embedded in the plug-in's assembly, or null when there is none
    public static Sprite LoadSpriteFromResource(BaseUnityPlugin plugin, string name)
    {
        var resource = plugin.GetType().Assembly.GetManifestResourceNames().FirstOrDefault(r => r.EndsWith("." + name));
        return resource == null ? null : new Sprite { name = name, texture = new Texture2D { name = name } };
    }
}

public static class GlobalStatic
{
    public static GameObject GetPrefab(string name) => ZNetScene.instance.GetPrefab(name);
    public static T GetPrefab<T>(string name) where T : Component => GetPrefab(name)?.GetComponent<T>();
}

public static class UI
{
    public static float ScaleFactor => GuiScaler.m_largeGuiScale;
}

public static class LibExtensions
{
    public static Coroutine Delay(this MonoBehaviour behaviour, float seconds, Action action) => behaviour.StartCoroutine(Wait(seconds, action));

    private static IEnumerator Wait(float seconds, Action action)
    {
        yield return new WaitForSeconds(seconds);
        action();
    }

    public static IEnumerable<(TKey, TValue)> AsTuple<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs) =>
        pairs.Select(pair => (pair.Key, pair.Value));

    public static GameObject GetPrefab(this ItemDrop.ItemData item) => item.m_dropPrefab;
    public static string GetName(this ItemDrop.ItemData item) => item.m_shared.m_name;
    public static Sprite GetIcon(this ItemDrop item) => item.m_itemData.m_shared.m_icons.FirstOrDefault();

    // Puts the texture on a quad named attachName over the item's model
    public static void ApplyTextureToPrefab(this CustomItem item, Texture2D texture, float scale, Vector2 tiling, Vector2 offset, string attachName)
    {
        var quad = new GameObject(attachName, typeof(MeshRenderer));
        quad.transform.SetParent(item.ItemPrefab.transform.GetChild(0), false);
        quad.transform.localScale = Vector3.one * scale;
        var material = quad.GetComponent<MeshRenderer>().material;
        material.mainTexture = texture;
        material.mainTextureScale = tiling;
        material.mainTextureOffset = offset;
    }
}
