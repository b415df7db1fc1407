/*
 * Stores an Addressables typed asset reference inside its own ScriptableObject asset, so several
 * objects can share one reference. The two subclasses fix the type to GameObject or BiomeData and
 * add create-menu entries.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class AssetReferenceLink<T> : ScriptableObject where T : UnityEngine.Object
{
    public AssetReferenceT<T> AssetReference { get { return assetReference; } }

    [SerializeField] private AssetReferenceT<T> assetReference;
}

[CreateAssetMenu(fileName = "GameObjectLink", menuName = "Data/AssetReferenceLink/GameObject", order = -1)]
public class GameObjectAssetReferenceLink : AssetReferenceLink<GameObject>
{
}

[CreateAssetMenu(fileName = "BiomeDataLink", menuName = "Data/AssetReferenceLink/BiomeData", order = -1)]
public class BiomeDataAssetReferenceLink : AssetReferenceLink<BiomeData>
{
}
