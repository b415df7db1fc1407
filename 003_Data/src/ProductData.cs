using System;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// What a product key stands for: a resource, a tool or an armour piece (normally exactly one of
/// them is set). Loaded by AssetData.GetProductData from "{folder}/{key}.asset". Sprites and
/// pickups come from the wrapped data.
/// </summary>
[CreateAssetMenu(fileName = "Product", menuName = "Data/Items/Product", order = 2)]
public class ProductData : ScriptableObject
{
    [SerializeField] private ResourceData resourceData;
    [SerializeField] private ToolData toolData;
    [SerializeField] private ArmorData armorData;

    [Tooltip("Pickup thrown for this product; when empty the resource's or the armour's own pickup is used")]
    [SerializeField] private AssetReference pickupReference;

    public ResourceData ResourceData => resourceData;
    public ToolData ToolData => toolData;
    public ArmorData ArmorData => armorData;

    public void GetSprite(Action<Sprite> callback)
    {
        if (resourceData)
        {
            resourceData.LoadSprite(callback);
        }
        else if (toolData)
        {
            AssetManager.LoadAsset(toolData.SpriteReference, callback, true, true);
        }
        else if (armorData)
        {
            armorData.LoadSprite(callback);
        }
        else
        {
            Debug.LogError($"Product {name} has no resource, tool or armor to take a sprite from");
        }
    }

    /// <summary>
    /// The TMP sprite sheet used to write this product inline in text; it is registered with
    /// TextMeshPro before the callback runs. Resources use their overlay sheet, tools their own
    /// sheet; armour has none.
    /// </summary>
    public void GetSpriteAssetOverlay(Action<TMP_SpriteAsset> callback)
    {
        if (resourceData)
        {
            string address = $"SpriteAssets/LevelResources/{resourceData.SpriteAsset}Overlay.asset";
            // The first load registers the sheet; the second is answered from the cache at once and
            // hands the sheet itself to the caller.
            AssetManager.LoadSpriteAsset(address, () =>
                AssetManager.LoadAsset(address, callback, true, false));
        }
        else if (toolData)
        {
            toolData.GetToolSpriteAsset(callback);
        }
        else
        {
            Debug.LogError($"Product {name} has no sprite asset overlay");
        }
    }

    public void GetPickupPrefab(Action<PickupObject> callback)
    {
        if (pickupReference != null && !string.IsNullOrEmpty(pickupReference.AssetGUID))
        {
            AssetManager.LoadAsset(pickupReference, callback, false, true);
        }
        else if (resourceData)
        {
            resourceData.GetPickupPrefab(callback);
        }
        else if (armorData)
        {
            armorData.GetPickupPrefab(callback);
        }
        else
        {
            Debug.LogError($"Product {name} has no pickup prefab");
        }
    }
}
