/*
 * On Awake, asks AssetManager to load a sprite asset for each key listed in the inspector, in list
 * order.
 */
using System.Collections.Generic;
using UnityEngine;

using TMPro;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class SpriteAssetLoader : MonoBehaviour
{
    [SerializeField] private List<string> spriteAssetKeys = new List<string>();

    private void Awake()
    {
        PreLoadSprites();
    }

    private void PreLoadSprites()
    {
        foreach (var key in spriteAssetKeys)
        {
            AssetManager.LoadSpriteAsset(key);
        }
    }
}
