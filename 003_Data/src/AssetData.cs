/*
 * Holds shared game configuration as one Unity asset: popup and billboard prefabs, colors, layers,
 * skins, resource and rarity tables, and TextMeshPro sprite sheets, all exposed through read-only
 * properties. Initialize must run once before the lookup methods are used. It prepares the rarity
 * sets and level progression, creates the repositories, fills the caches for product resources,
 * skins, resource UI data and default debuffs, and registers sprite sheets with TextMeshPro. Skin
 * lookups walk the ordered skin cache by position to cycle forward or backward under a caller's
 * predicate. Planet, resource and product data load asynchronously through AssetManager, using
 * asset paths built from indexes, type names or keys, and hand the result to the caller's
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Data;
using Data.Repositories;
using Data.Repositories.AbilityRepository;
using Data.Repositories.BoosterRepository;
using Data.Repositories.EffectRepository;
using Data.Repositories.EffectRepository.Effects.Records;
using Data.Repositories.EffectUIRepository;
using Data.Repositories.FishRepository;
using Sirenix.OdinInspector;
using TMPro;
using UI.World;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// Created from the asset menu, with fields filled in the Inspector. Repositories, caches and
/// LevelCountTotal stay empty until Initialize runs.
/// </summary>
[CreateAssetMenu(fileName = "Assets", menuName = "Data/Assets", order = 10000)]
public class AssetData : ScriptableObject
{
    #region Billboards

    [Header("Popups")]
    [SerializeField] private InfoPopup infoPopupWorld;
    [SerializeField] private InfoPopup infoPopupWorldOutline;
    [Space]
    [SerializeField] private InfoPopup infoPopupWorldDamagePlayer;
    [SerializeField] private InfoPopup infoPopupWorldDamageDefault;
    #endregion

    #region Colors
    [Header("Colors")]
    [SerializeField] private Color controllerLedColor;
    /// <summary>
    /// Read by player number modulo its length, so having fewer colors than players makes colors
    /// repeat.
    /// </summary>
    [SerializeField] private Color[] playerColors;
    [Header("Textures")]
    [SerializeField] private Texture[] playerSkinTextures;
    #endregion

    #region Assets
    #region Sprites
    [Header("Assets")]
    [SerializeField] private Player playerPrefab;
    [SerializeField] private PawnData playerData;

    [SerializeField] private Data.PlayerLevelProgression playerLevelProgression;

    [Space]
    [SerializeField] private Sprite loadingSprite;
    [SerializeField] private Sprite ticketSprite;
    #endregion
    #endregion

    #region Assets - Layers
    [Header("Layers")]
    [SerializeField] private LayerMasks layers;
    [SerializeField] private LayerMask[] cameraLayers;

    [Header("Data")]
    [SerializeField] private GlobalRumbles rumbles;

    /// <summary>
    /// Each entry maps one planet index to the level numbers it holds. GetPlanetIndex takes the
    /// first entry whose list contains the level, so list order decides a level listed under two
    /// planets.
    /// </summary>
    [SerializeField] private List<PlanetConnectedLevels> planetConnectedLevels = new();
    #endregion

    #region Data
    [SerializeField] private ResourceRarityData resourceRarities;
    [Space]
    [SerializeField] private LanguageInfoData[] languageInfoData;
    /// <summary>
    /// Only the last element is read, and it becomes LevelCountTotal. The array must not be empty
    /// or that read throws.
    /// </summary>
    [SerializeField] private int[] levelIndexes;

    /// <summary>
    /// Initialize copies these key/resource pairs into productDataResourceHash. Keys must be unique
    /// because Dictionary.Add throws on a repeated key.
    /// </summary>
    [Space]
    [SerializeField] private ProductDataResources[] productDataResources;

    /// <summary>
    /// Initialize keys these entries by ResourceType in ResourceUIDataHash, so two entries with the
    /// same type make it throw.
    /// </summary>
    [Space]
    [SerializeField] private ResourceUIData[] resourceUIDatas;
    #endregion

    #region Scene Data
    /// <summary>
    /// Prefabs that InitializeDefaultPools hands to PoolManager.
    /// </summary>
    [Space]
    [SerializeField] private List<GameObject> hitMarkerInitialPool;
    #endregion

    #region Default Values
    /// <summary>
    /// When several records share a DebuffType, the first one in the array is kept and the later
    /// ones are skipped.
    /// </summary>
    [Space]
    [SerializeField] private DebuffEffectRecord[] defaultDebuffEffects;
    /// <summary>
    /// Passed unchanged to the EffectUIRepository constructor in InitializeRepositories.
    /// </summary>
    [Space]
    [SerializeField] private List<EffectUIRecord> effectUIRecords = new();
    #endregion

    #region Billboard Controllers
    [Space]
    [SerializeField] private RefineryBillboardController refineryBillboardController;
    [SerializeField] private ConstructionBillboardController constructionBillboardController;
    [SerializeField] private PickupBillboardController pickupBillboardController;
    [SerializeField] private VehicleBillboardController vehicleBillboardController;
    [SerializeField] private MountableBillboardController mountableBillboardController;
    [SerializeField] private MovableObjectBillboardController movableObjectBillboardController;
    [SerializeField] private KrakenLegBillboardController krakenLegBillboardController;
    [SerializeField] private PawnBillboardController pawnBillboardController;
    [SerializeField] private GenericBillboardController genericBillboardController;
    [SerializeField] private MultiplayerInteractableBillboardController multiplayerInteractableBillboardController;
    [SerializeField] private PlanetPickupProgressTrackerBillboardController pickupProgressTrackerBillboardController;
    #endregion


    #region Public Properties
    /// <summary>
    /// Array order fixes each skin's position for index lookups and cycling, and each AssetGUID
    /// must be unique.
    /// </summary>
    [field: Space]
    [field: SerializeField] public PlayerSkinData[] PlayerSkins { get; private set; }
    [field: Space]
    [field: SerializeField] public LevelPlanetData[] MainLevelPlanetData { get; private set; }

    [field: Header("TMP Sprite Assets")]
    [field: SerializeField] public TMP_SpriteAsset KeyboardSprites { get; private set; }
    [field: SerializeField] public TMP_SpriteAsset UniversalControllerSprites { get; private set; }
    [field: Space]
    [field: SerializeField] public TMP_SpriteAsset XboxControllerSprites { get; private set; }
    [field: SerializeField] public TMP_SpriteAsset PlayStationControllerSprites { get; private set; }
    [field: Space]
    [field: SerializeField] public TMP_SpriteAsset SwitchControllerSprites { get; private set; }
    
    public InfoPopup InfoPopupWorld => infoPopupWorld;
    public InfoPopup InfoPopupWorldOutline => infoPopupWorldOutline;
    public InfoPopup InfoPopupWorldDamagePlayer => infoPopupWorldDamagePlayer;
    public InfoPopup InfoPopupWorldDamageDefault => infoPopupWorldDamageDefault;
    public Color ControllerLedColor => controllerLedColor;
    public Player PlayerPrefab => playerPrefab;
    public PawnData PlayerData => playerData;
    public Data.PlayerLevelProgression PlayerLevelProgression => playerLevelProgression;
    public Sprite LoadingSprite => loadingSprite;
    public Sprite TicketSprite => ticketSprite;
    /// <summary>
    /// The repository properties stay null until Initialize creates them.
    /// </summary>
    public ToolRepository ToolRepository { get; private set; }
    public ArmorRepository ArmorRepository { get; private set; }
    public RefineryRepository RefineryRepository { get; private set; }
    public ChallengeRepository ChallengeRepository { get; private set; }
    public BoosterRepository BoosterRepository { get; private set; }
    public AbilityRepository AbilityRepository { get; private set; }
    public EffectRepository EffectRepository { get; private set; }
    public EffectUIRepository EffectUIRepository { get; private set; }
    public FishingRepository FishingRepository { get; private set; }
    public LayerMasks Layers => layers;
    public LayerMask[] CameraLayers => cameraLayers;
    public GlobalRumbles Rumbles => rumbles;
    public LanguageInfoData[] LanguageInfoData => languageInfoData;
    /// <summary>
    /// Zero until Initialize sets it from the last entry of levelIndexes.
    /// </summary>
    public int LevelCountTotal { get; private set; }
    public List<PlanetConnectedLevels> AllPlanetConnectedLevels => planetConnectedLevels;
    public RefineryBillboardController RefineryBillboardController => refineryBillboardController;
    public ConstructionBillboardController ConstructionBillboardController => constructionBillboardController;
    public PickupBillboardController PickupBillboardController => pickupBillboardController;
    public VehicleBillboardController VehicleBillboardController => vehicleBillboardController;
    public MountableBillboardController MountableBillboardController => mountableBillboardController;
    public MovableObjectBillboardController MovableObjectBillboardController => movableObjectBillboardController;
    public KrakenLegBillboardController KrakenLegBillboardController => krakenLegBillboardController;
    public PawnBillboardController PawnBillboardController => pawnBillboardController;
    public GenericBillboardController GenericBillboardController => genericBillboardController;
    public MultiplayerInteractableBillboardController MultiplayerInteractableBillboardController => multiplayerInteractableBillboardController;
    public PlanetPickupProgressTrackerBillboardController PickupProgressTrackerBillboardController => pickupProgressTrackerBillboardController;

    #endregion

    #region Cache
    /// <summary>
    /// Keyed by skin AssetGUID but kept in insertion order, so one entry can be read either by GUID
    /// or by its position in PlayerSkins.
    /// </summary>
    private readonly OrderedDictionary _playerSkins = new();
    private readonly Dictionary<string, ResourceType> productDataResourceHash = new();
    public Dictionary<ResourceType, ResourceUIData> ResourceUIDataHash { get; private set; } = new();
    #endregion

    #region Methods

    /// <summary>
    /// Call once before any lookup. The caches are never cleared, so a second call throws when
    /// Dictionary.Add or OrderedDictionary.Add meets a key already present. The debuff loop is the
    /// only part that tolerates repeats.
    /// </summary>
    public void Initialize()
    {
        // resourceRarities is a struct field, so this call updates the stored value in place and
        // its hash sets persist.
        resourceRarities.Initialize();
        PlayerLevelProgression.Initialize();

        InitializeRepositories();

        foreach (ProductDataResources data in productDataResources)
        {
            productDataResourceHash.Add(data.key, data.resourceType);
        }

        foreach (PlayerSkinData playerSkinData in PlayerSkins)
        {
            _playerSkins.Add(playerSkinData.AssetReference.AssetGUID, playerSkinData);
        }

        for (int i = 0; i < resourceUIDatas.Length; i++)
        {
            ResourceUIData resourceUIData = resourceUIDatas[i];

            ResourceUIDataHash.Add(resourceUIData.ResourceType, resourceUIData);
        }

        // ^1 reads the last element, so for levelIndexes {3, 7, 12} LevelCountTotal is 12, not the
        // array length 3.
        LevelCountTotal = levelIndexes[^1];

        foreach (DebuffEffectRecord defaultDebuffEffect in defaultDebuffEffects)
        {
            // Skipping known types keeps the first record for each type and avoids the throw that
            // Add gives on a duplicate key.
            if (DefaultDebuffEffects.ContainsKey(defaultDebuffEffect.DebuffType))
                continue;

            DefaultDebuffEffects.Add(defaultDebuffEffect.DebuffType, defaultDebuffEffect);
        }
        // Add sprite asset after loading to TextMeshPro
        MaterialReferenceManager.AddSpriteAsset(TMP_TextUtilities.GetSimpleHashCode(KeyboardSprites.name), KeyboardSprites);
        // Each sheet is registered under the simple hash of its asset name, so renaming the asset
        // changes the key TextMeshPro finds it by.
        MaterialReferenceManager.AddSpriteAsset(TMP_TextUtilities.GetSimpleHashCode(UniversalControllerSprites.name), UniversalControllerSprites);
        MaterialReferenceManager.AddSpriteAsset(TMP_TextUtilities.GetSimpleHashCode(XboxControllerSprites.name), XboxControllerSprites);
        MaterialReferenceManager.AddSpriteAsset(TMP_TextUtilities.GetSimpleHashCode(PlayStationControllerSprites.name), PlayStationControllerSprites);
    }
    #endregion

    #region Scene Data Methods

    /// <summary>
    /// Works only from hitMarkerInitialPool and does not depend on Initialize, asking PoolManager
    /// to spawn each listed prefab with the same fixed arguments.
    /// </summary>
    public void InitializeDefaultPools()
    {
        foreach (GameObject hitmarker in hitMarkerInitialPool)
        {
            PoolManager.Spawn(hitmarker, 8, 1, 5);
        }
    }
    #endregion

    #region Color Data Methods

    /// <summary>
    /// Wraps the player number with modulo, so with 4 colors player 5 gets playerColors[1]. A
    /// negative index gives a negative remainder and an empty array divides by zero, so pass
    /// non-negative indexes with colors assigned.
    /// </summary>
    public Color GetPlayerColor(int playerIndex)
    {
        return playerColors[playerIndex % playerColors.Length];
    }

    /// <summary>
    /// Wraps the same way as GetPlayerColor, but a missing or empty array raises an explicit
    /// exception first.
    /// </summary>
    public Texture GetPlayerSkinTexture(int playerIndex)
    {
        if (playerSkinTextures.IsNullOrEmpty())
        {
            throw new Exception("Must assign at least one player skin texture in AssetData");
        }

        return playerSkinTextures[playerIndex % playerSkinTextures.Length];
    }
    #endregion

    /// <summary>
    /// Builds fresh repositories on each call. Only EffectUIRepository receives serialized data,
    /// the effectUIRecords list.
    /// </summary>
    private void InitializeRepositories()
    {
        ToolRepository = new ToolRepository();
        ArmorRepository = new ArmorRepository();
        RefineryRepository = new RefineryRepository();
        ChallengeRepository = new ChallengeRepository();
        BoosterRepository = new BoosterRepository();
        AbilityRepository = new AbilityRepository();
        EffectRepository = new EffectRepository();
        FishingRepository = new FishingRepository();
        EffectUIRepository = new EffectUIRepository(effectUIRecords);
    }

    #region Skin Settings Methods

    /// <summary>
    /// The int indexer of OrderedDictionary reads by position, so skinIndex is the index into
    /// PlayerSkins in the order Initialize added them.
    /// </summary>
    public PlayerSkinData GetPlayerSkinData(int skinIndex) => (PlayerSkinData)_playerSkins[skinIndex];
    /// <summary>
    /// Looks up by GUID. An unknown GUID yields null, which the cast to the struct cannot unbox, so
    /// it throws.
    /// </summary>
    public PlayerSkinData GetPlayerSkinData(AssetReferenceT<GameObject> skinAssetReference) => (PlayerSkinData)_playerSkins[skinAssetReference.AssetGUID];
    /// <summary>
    /// Steps backward from the current skin, wrapping from 0 to the last, and returns the first
    /// skin the predicate accepts. The loop stops after testing the current skin itself: with three
    /// skins and the current at 0 it tests 2, 1, then 0. If none pass it still returns the current
    /// one. An unregistered GUID returns default, a PlayerSkinData whose AssetReference is null.
    /// </summary>
    public PlayerSkinData GetPreviousPlayerSkinData(AssetReferenceT<GameObject> skinAssetReference, Predicate<PlayerSkinData> condition)
    {
        if (!_playerSkins.Contains(skinAssetReference.AssetGUID)) return default;
        // OrderedDictionary has no key-to-position lookup, so the keys are copied to a list in
        // insertion order to find the index.
        int currentIndex = _playerSkins.Keys.Cast<string>().ToList().IndexOf(skinAssetReference.AssetGUID);
        int index = currentIndex;
        do
        {
            index--;
            if (index < 0) index = _playerSkins.Count - 1; // Loop back to the end.
            PlayerSkinData playerSkinData = GetPlayerSkinData(index);
            if (condition(playerSkinData)) return playerSkinData;
        } while (index != currentIndex);
        return GetPlayerSkinData(currentIndex);
    }
    /// <summary>
    /// Mirror of GetPreviousPlayerSkinData that steps forward instead. With three skins and the
    /// current at 2 it tests 0, 1, then 2, wrapping past the end back to 0.
    /// </summary>
    public PlayerSkinData GetNextPlayerSkinData(AssetReferenceT<GameObject> skinAssetReference, Predicate<PlayerSkinData> condition)
    {
        if (!_playerSkins.Contains(skinAssetReference.AssetGUID)) return default;
        int currentIndex = _playerSkins.Keys.Cast<string>().ToList().IndexOf(skinAssetReference.AssetGUID);
        int index = currentIndex;
        do
        {
            index++;
            if (index >= _playerSkins.Count) index = 0; // Loop back to the start.
            PlayerSkinData playerSkinData = GetPlayerSkinData(index);
            if (condition(playerSkinData)) return playerSkinData;
        } while (index != currentIndex);
        return GetPlayerSkinData(currentIndex);
    }

    #endregion

    #region Planet Data Methods
    /// <summary>
    /// Adds one before searching, so level index 4 is looked up as 5 in LevelIndexes. Entries are
    /// searched in list order, and a level that no planet lists falls back to planet 1.
    /// </summary>
    private int GetPlanetIndex(int levelIndex)
    {
        int currentLevelIndex = levelIndex + 1;
        for (int i = 0; i < planetConnectedLevels.Count; ++i)
        {
            if (planetConnectedLevels[i].LevelIndexes.Contains(currentLevelIndex))
                return planetConnectedLevels[i].PlanetIndex;
        }
        return 1;
    }
    /// <summary>
    /// Returns an array copy of the level list from the first entry with this planet index, or null
    /// when no entry matches.
    /// </summary>
    public int[] GetPlanetConnectedPlanetIndexes(int planetIndex)
    {
        PlanetConnectedLevels planetConnectedLevel = planetConnectedLevels.FirstOrDefault(x => x.PlanetIndex == planetIndex);
        return planetConnectedLevel?.LevelIndexes.ToArray();
    }

    /// <summary>
    /// The asset number is one less than planetIndex, so planet 1 loads
    /// "Planets/LevelPlanetDataLevel0.asset". The callback gets the data once AssetManager finishes
    /// loading.
    /// </summary>
    public void LoadLevelPlanetData(int planetIndex, Action<LevelPlanetData> callback)
    {
        AssetManager.LoadAsset($"Planets/LevelPlanetDataLevel{planetIndex - 1}.asset",
            callback, true);
    }
    /// <summary>
    /// Chains two loads: the level maps to a planet index, the planet data loads, and then the icon
    /// loads from its reference. The callback runs only after both loads finish.
    /// </summary>
    public void GetPlanetSprite(int levelIndex, Action<Sprite> callback)
    {
        LoadLevelPlanetData(GetPlanetIndex(levelIndex),
            levelPlanetData =>
            {
                AssetManager.LoadAsset(levelPlanetData.PlanetIconReference,
                    callback, true);
            });
    }

    /// <summary>
    /// Same chain as GetPlanetSprite minus the second load, passing the loaded data's Title to the
    /// callback.
    /// </summary>
    public void GetPlanetTitle(int levelIndex, Action<string> callback)
    {
        LoadLevelPlanetData(GetPlanetIndex(levelIndex),
            levelPlanetData =>
            {
                callback(levelPlanetData.Title);
            });
    }
    #endregion

    #region Resource Methods
    /// <summary>
    /// Uses the enum member's name as the key, so the asset must be named ResourceData followed by
    /// that name.
    /// </summary>
    public static void LoadResourceData(ResourceType type, Action<ResourceData> callBack)
    {
        LoadResourceData(type.ToString(), callBack);
    }

    public static void LoadResourceData(string key, Action<ResourceData> callBack)
    {
        AssetManager.LoadAsset($"LevelResources/ResourceData{key}.asset", callBack, true);
    }

    /// <summary>
    /// Returns false with a default struct when the type has no cached entry. Otherwise it copies
    /// the entry out and returns true. The cache is filled only by Initialize.
    /// </summary>
    public bool GetResourceUIData(ResourceType resourceType, out ResourceUIData resourceUIData)
    {
        if (!ResourceUIDataHash.ContainsKey(resourceType))
        {
            resourceUIData = default;
            return false;
        }

        resourceUIData = ResourceUIDataHash[resourceType];
        return true;
    }
    #endregion

    #region Product Data Methods
    /// <summary>
    /// type names the folder and key names the file, so key "K" with type "Swords" loads
    /// "Swords/K.asset". GetType can derive the folder from a key, and the callback is optional.
    /// </summary>
    public static void GetProductData(string key, string type, Action<ProductData> callBack = null)
    {
        AssetManager.LoadAsset($"{type}/{key}.asset", callBack, true);
    }

    /// <summary>
    /// Runs case-sensitive substring checks in order, and the first match wins, while "Event"
    /// anywhere in the key adds a prefix. For example, "EventIronSword" gives "EventSwords",
    /// "IronChestplate" gives "Armors", and an unmatched key gives "LevelResources". "Pickaxe" has
    /// a lowercase "axe", so it skips the "Axe" test and reaches "Pickaxes".
    /// </summary>
    public static string GetType(string key)
    {
        string eventText = "";
        if(key.Contains("Event")) eventText += "Event";
        
        if (key.Contains("Axe")) return eventText + "Axes";
        if (key.Contains("Pickaxe")) return eventText + "Pickaxes";
        if (key.Contains("Sword")) return eventText + "Swords";
        if (key.Contains("Helmet") || key.Contains("Chestplate") || key.Contains("Armor") || key.Contains("Chestpiece"))
        {
            return eventText + "Armors";
        }

        return eventText + "LevelResources";
    }

    /// <summary>
    /// A null, empty or unknown key all return ResourceType.None, so None also means "not found".
    /// </summary>
    public ResourceType GetProductDataResourceType(string key)
    {
        if (!string.IsNullOrEmpty(key) && productDataResourceHash.ContainsKey(key))
        {
            return productDataResourceHash[key];
        }

        return ResourceType.None; 
    }
    #endregion

    #region LanguageSettings
    public bool ContainsLanguage(int language)
    {
        return false;
    }

    /// <summary>
    /// Reads the language list through AssetManager.I.Assets and returns the titles in array order.
    /// </summary>
    public string[] GetLanguageStrings()
    {
        LanguageInfoData[] infoData = AssetManager.I.Assets.LanguageInfoData;
        List<string> stringContainer = new List<string>();

        for (int i = 0; i < infoData.Length; i++)
        {
            stringContainer.Add(infoData[i].Title);
        }

        return stringContainer.ToArray();
    }
    #endregion

    #region DefaultEffectsData
    /// <summary>
    /// For a missing type it logs an error and returns null, so callers must handle null.
    /// </summary>
    public DebuffEffectRecord GetDefaultDebuffEffect(PawnDebuffType type)
    {
        if (DefaultDebuffEffects.ContainsKey(type))
            return DefaultDebuffEffects[type];
        else
        {
            Debug.LogError($"Default Debuff Effect not found for type: {type}");
            return null;    
        }
    }

    /// <summary>
    /// Getter-only, so the dictionary instance is fixed, but callers can still change its contents.
    /// Initialize fills it.
    /// </summary>
    public Dictionary<PawnDebuffType, DebuffEffectRecord> DefaultDebuffEffects { get; } = new();
    #endregion

    #region Data Classes

    [Serializable]
    public struct PlayerSkinData
    {
        [field: SerializeField] public AssetReferenceT<GameObject> AssetReference { get; private set; }
        [field: Space]
        [field: Tooltip("Enabled - unlocked by default"), SerializeField] public bool Default { get; private set; }
        [field: Tooltip("Enabled - doesn't appear in skin selection until unlocked"), SerializeField] public bool Secret { get; private set; }
        [field: Tooltip("Enabled - shows armor"), SerializeField] public bool Armor { get; private set; }
        /// <summary>
        /// A non-secret skin is always visible. A secret skin shows only once unlocked, either
        /// through Default or through a saved unlock for its GUID.
        /// </summary>
        public readonly bool Visible => !Secret || Unlocked;
        public readonly bool Unlocked => Default || SaveManager.I.Skins.SkinUnlocked(AssetReference.AssetGUID);
    }

    [Serializable]
    public sealed class GlobalRumbles
    {
        [field: SerializeField] public RumbleRecord Light { get; private set; }
        [field: SerializeField] public RumbleRecord Medium { get; private set; }
        [field: SerializeField] public RumbleRecord Heavy { get; private set; }
    }

    /// <summary>
    /// The values are explicit because Unity stores serialized enum fields as their integers.
    /// </summary>
    public enum RarityType
    {
        Common = 0,
        Uncommon = 1,
        Rare = 2,
        Epic = 3,
        Legendary = 4,
        Super = 5
    }
    [Serializable]
    public struct RaritySpriteData
    {
        public Sprite Blank;
        [Space]
        public Sprite Common;
        public Sprite Uncommon;
        [Space]
        public Sprite Rare;
        public Sprite Epic;
        [Space]
        public Sprite Legendary;
        public Sprite Super;
        /// <summary>
        /// The ticket reuses the Epic sprite rather than a field of its own.
        /// </summary>
        public Sprite Ticket => Epic;
    }

    [Serializable]
    public struct ResourceRarityData
    {
        [SerializeField] private ResourceType[] _uncommon;
        [SerializeField] private ResourceType[] _rare;
        [SerializeField] private ResourceType[] _epic;
        [SerializeField] private ResourceType[] _legendary;
        [SerializeField] private ResourceType[] _super;

        public HashSet<ResourceType> Uncommon;
        public HashSet<ResourceType> Rare;
        public HashSet<ResourceType> Epic;
        public HashSet<ResourceType> Legendary;
        public HashSet<ResourceType> Super;

        /// <summary>
        /// Builds the public lookup sets from the serialized arrays and must run before any set is
        /// read, since the sets start out null. Common has no array here.
        /// </summary>
        public void Initialize()
        {
            Uncommon = new HashSet<ResourceType>(_uncommon);
            Rare = new HashSet<ResourceType>(_rare);
            Epic = new HashSet<ResourceType>(_epic);
            Legendary = new HashSet<ResourceType>(_legendary);
            Super = new HashSet<ResourceType>(_super);
        }
    }

    [Serializable]
    class ProductDataResources
    {
        public string key;
        public ResourceType resourceType;

        public ProductDataResources(string key, ResourceType resourceType)
        {
            this.key = key;
            this.resourceType = resourceType;
        }
    }

    [Serializable]
    public struct ResourceUIData
    {
        [SerializeField] private ResourceType resourceType;
        [SerializeField] private bool showInInventory;
        [SerializeField] private bool showInResourcePanel;
        [SerializeField] private bool canBeTracked;
        [SerializeField] private string spriteAsset;

        public ResourceType ResourceType => resourceType;
        public bool ShowInInventory => showInInventory;
        public bool ShowInResourcePanel => showInResourcePanel;
        public bool CanBeTracked => canBeTracked;
        public string SpriteAsset => spriteAsset;

        /// <summary>
        /// Copies the type, the three display flags and the sprite name from a ResourceData, giving
        /// the same shape of record as the Inspector entries.
        /// </summary>
        public ResourceUIData(ResourceData resourceData)
        {
            resourceType = resourceData.Type;
            showInInventory = resourceData.ShowInInventory;
            showInResourcePanel = resourceData.ShowInResourcePanel;
            canBeTracked = resourceData.CanBeTracked;
            spriteAsset = resourceData.SpriteAsset;
        }
    }

    [Serializable]
    public struct LayerMasks
    {
        public LayerMask interactable;
        public LayerMask attackable;
        public LayerMask pawn;
        public LayerMask player;
        public LayerMask pawnSkin;
        public LayerMask ground;
        public LayerMask selectable;
        public LayerMask mountableFloor;
        public LayerMask xray;
        public LayerMask pathNodeBlockTriggers;
        public LayerMask pathNodeBlockColliders;
        public LayerMask lava;
        public LayerMask poison;
        public LayerMask water;
        public LayerMask vehiclePuzzle;
        public LayerMask death;
        public LayerMask vehicle;
        public LayerMask underwater;
        public LayerMask bossWall;
        public LayerMask mountable;
        public LayerMask uiPreview;
        public LayerMask billboard;
    }
    #endregion
}

/// <summary>
/// Each LevelIndexes value is matched against a level index plus one in GetPlanetIndex.
/// LevelIndexes returns the live list, so changes made through it alter the stored data.
/// </summary>
[Serializable]
public class PlanetConnectedLevels
{
    [SerializeField] private int planetIndex;
    [SerializeField] private List<int> levelIndexes;
    public int PlanetIndex => planetIndex;
    public List<int> LevelIndexes => levelIndexes;

    public PlanetConnectedLevels(int planetIndex, List<int> levelIndexes)
    {
        this.planetIndex = planetIndex;
        this.levelIndexes = levelIndexes;
    }

}
