using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// A gatherable resource: what it is, how it is gathered (tool, health, drops, regeneration,
/// experience) and how it is shown. Loaded from "LevelResources/ResourceData{Type}.asset".
/// </summary>
[CreateAssetMenu(fileName = "ResourceData", menuName = "Data/Items/Resource", order = 1)]
public class ResourceData : ScriptableObject
{
    /// <summary>
    /// Resources that belong to quests and story progress rather than to the economy; the debug
    /// panel leaves them out of "add all resources" and grants them on their own. The first entry
    /// is the resource crate, which the quest grant skips.
    /// </summary>
    public static readonly ResourceType[] QuestResources =
    {
        ResourceType.ResourceCrate,
        ResourceType.Key,
        ResourceType.RedKey,
        ResourceType.BlueKey,
        ResourceType.GreenKey,
        ResourceType.WhiteKey,
        ResourceType.KeyGoldRed,
        ResourceType.KeyGoldBlue,
        ResourceType.Troll,
        ResourceType.Captain,
        ResourceType.Tailor,
        ResourceType.Farmer,
        ResourceType.Adventurer,
        ResourceType.ShipBuilder,
        ResourceType.Scroll,
        ResourceType.Plan,
        ResourceType.Ladder,
        ResourceType.HarpieWings,
        ResourceType.MinotaurHead,
        ResourceType.CyclopeEye,
        ResourceType.MedusaHead,
        ResourceType.CerberusCollar,
        ResourceType.PoseidonCrown,
        ResourceType.EmeraldTablet,
        ResourceType.PurificationStaff,
        ResourceType.CleopatraHeart,
        ResourceType.SoulCleopatra,
        ResourceType.QilinHorn,
        ResourceType.KatanaHandle,
        ResourceType.KatanaCollar,
        ResourceType.KatanaBlade,
    };

    [SerializeField] private ResourceType type;
    [Tooltip("Product key of this resource; empty means the type name")]
    [SerializeField] private string key;

    [Header("Visuals")]
    [SerializeField] private string spriteAsset;
    [SerializeField] private AssetReferenceT<Sprite> spriteReference;
    [SerializeField] private AssetReference pickupReference;
    [SerializeField] private ResourceSound assignedSound;

    [Header("UI")]
    [SerializeField] private bool showInInventory = true;
    [SerializeField] private bool showInResourcePanel = true;
    [SerializeField] private bool canBeTracked = true;

    [Header("Gathering")]
    [SerializeField] private ToolType toolType;
    [SerializeField] private int requiredToolLevel;
    [SerializeField] private RangeF health = new RangeF(10f, 10f);
    [Tooltip("Health regained per second; a max of 0 or less means the resource never regenerates")]
    [SerializeField] private RangeF regenerationRate = new RangeF(0f, 0f);
    [Tooltip("Resources dropped per point of damage")]
    [SerializeField] private RangeF resourcesPerDamage = new RangeF(1f, 1f);
    [SerializeField] private RangeI experienceForGathering = new RangeI(0, 0);
    [SerializeField] private bool isRainbowResource;

    public ResourceType Type => type;
    /// <summary>
    /// For example a Wood resource with no key set answers "Wood".
    /// </summary>
    public string Key => string.IsNullOrEmpty(key) ? type.ToString() : key;
    /// <summary>
    /// Name of the TMP sprite asset; the overlay sheet is "SpriteAssets/LevelResources/{SpriteAsset}Overlay.asset".
    /// </summary>
    public string SpriteAsset => spriteAsset;
    public ResourceSound AssignedSound => assignedSound;
    public bool ShowInInventory => showInInventory;
    public bool ShowInResourcePanel => showInResourcePanel;
    public bool CanBeTracked => canBeTracked;
    public ToolType ToolType => toolType;
    public int RequiredToolLevel => requiredToolLevel;
    public RangeF Health => health;
    public RangeF RegenerationRate => regenerationRate;
    public RangeF ResourcesPerDamage => resourcesPerDamage;
    public RangeI ExperienceForGathering => experienceForGathering;
    public bool IsRainbowResource => isRainbowResource;

    /// <summary>
    /// The gib prefab thrown when this resource drops; the result arrives through the callback.
    /// </summary>
    public void GetPickupPrefab(Action<PickupObject> callback)
    {
        AssetManager.LoadAsset(pickupReference, callback, false, true);
    }

    public void LoadSprite(Action<Sprite> callback)
    {
        AssetManager.LoadAsset(spriteReference, callback, true, true);
    }
}
