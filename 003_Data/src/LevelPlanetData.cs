using System;
using Data.Trackers;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// Per-planet settings: which level and planet it is, its title term, the resources found there,
/// the sphere's radius, gravity and ground clipping, the dungeons reached from it, and the icon,
/// ambience and music assets. A dungeon planet also has pickup tracker data.
/// </summary>
[CreateAssetMenu(fileName = "LevelPlanetData", menuName = "Data/Level Planet", order = 101)]
public class LevelPlanetData : ScriptableObject
{
    [SerializeField] private int levelIndex;
    [SerializeField] private int planetIndex;
    [SerializeField] private string title;
    [SerializeField] private ResourceType[] resources = Array.Empty<ResourceType>();

    [Header("Surface")]
    [SerializeField] private float radius = 50f;
    [SerializeField] private float gravity = 50f;
    [SerializeField] private float groundClippingThreshold;

    [Header("Dungeons")]
    [SerializeField] private LevelPlanetData[] connectedDungeon = Array.Empty<LevelPlanetData>();
    [SerializeField] private PlanetPickupTrackerData dungeonPickupTrackerData;

    [Header("Assets")]
    [SerializeField] private AssetReferenceT<Sprite> planetIconReference = new AssetReferenceT<Sprite>();
    [SerializeField] private AssetReference ambienceReference = new AssetReference();
    [SerializeField] private AssetReference musicDataReference = new AssetReference();

    /// <summary>
    /// One-based: level index 1 is the level loaded with index 0.
    /// </summary>
    public int LevelIndex => levelIndex;
    /// <summary>
    /// One-based; planet n is stored as "Planets/LevelPlanetDataLevel{n - 1}.asset".
    /// </summary>
    public int PlanetIndex => planetIndex;
    /// <summary>
    /// Localisation term under "Locations/".
    /// </summary>
    public string Title => title;
    public ResourceType[] Resources => resources;
    public float Radius => radius;
    public float Gravity => gravity;
    public float GroundClippingThreshold => groundClippingThreshold;
    public LevelPlanetData[] ConnectedDungeon => connectedDungeon;
    /// <summary>
    /// Null for planets that are not dungeons.
    /// </summary>
    public PlanetPickupTrackerData DungeonPickupTrackerData => dungeonPickupTrackerData;
    public AssetReferenceT<Sprite> PlanetIconReference => planetIconReference;
    /// <summary>
    /// An empty GUID means the planet has no ambience set.
    /// </summary>
    public AssetReference AmbienceReference => ambienceReference;
    /// <summary>
    /// An empty GUID means the planet has no music data.
    /// </summary>
    public AssetReference MusicDataReference => musicDataReference;
}
