/*
 * Holds the saved state of one level in a save slot. It keeps a record for each level element of
 * nine kinds: pickups, refineries, constructions, spawners, mountables, mountable spawners,
 * movable objects, level resources and custom tiles. It also keeps a few level-wide counters and
 * flags. Each record kind lives twice: in a serialized list and in a non-serialized dictionary
 * keyed by element index (mountables by their own index), which Initialize rebuilds from the lists
 * after loading. Get methods look up the dictionary and, on a miss, create a record, add it to
 * both collections and save, so a lookup can write the file. Most mutators then call Save, which
 * does nothing for the memory-only file index, while the Clear methods never save.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LevelSave : SaveBase
{
    #region Properties
    /// <summary>
    /// Compared with the stored savedVersion in CheckBackwardsCompatibility. Changing this string
    /// makes every loaded level re-stamp its version and save once.
    /// </summary>
    public static string Version => "1.0.0";

    /// <summary>
    /// Recomputed on every access, so it follows whichever slot index the manager's settings hold
    /// at that moment. With slot index 2 the path ends in "/2/Levels".
    /// </summary>
    public static string FileDirectory => $"{SaveManager.I.RemoteDirectory}/{SaveManager.I.Settings.SaveSlotIndex}/Levels";
    public static string FileName => "Level";

    /// <summary>
    /// The list setters here and below only swap the backing list. The matching dictionary is not
    /// touched, so after assigning a list the cache still points at the old records until
    /// Initialize runs again.
    /// </summary>
    public List<PickupSaveData> Pickups
    {
        get => pickups;
        set => pickups = value;
    }
    public List<RefinerySaveData> Refineries
    {
        get => refineries;
        set => refineries = value;
    }
    public List<ConstructionSaveData> Constructions
    {
        get => constructions;
        set => constructions = value;
    }
    public List<SpawnerSaveData> Spawners
    {
        get => spawners;
        set => spawners = value;
    }
    public List<MountableSaveData> Mountables
    {
        get => mountables;
        set => mountables = value;
    }
    public List<MountableSpawnerSaveData> MountableSpawners
    {
        get => mountableSpawners;
        set => mountableSpawners = value;
    }
    public List<MovableObjectSaveData> MovableObjects
    {
        get => movableObjects;
        set => movableObjects = value;
    }
    public List<LevelResourceSaveData> LevelResources
    {
        get => levelResources;
        set => levelResources = value;
    }
    public List<CustomTileSaveData> CustomTiles
    {
        get => customTiles;
        set => customTiles = value;
    }

    /// <summary>
    /// Backed by the field sharkCught. In this file only DisableShark and the copy constructor
    /// write it.
    /// </summary>
    public bool SharkCought
    {
        get => sharkCught;
        set => sharkCught = value;
    }
    public bool KrakenKilled
    {
        get => krakenKilled;
        set => krakenKilled = value;
    }
    /// <summary>
    /// Starts at 1 through its field initializer. In this file it only grows, through
    /// IncreaseSequence.
    /// </summary>
    public int Sequence
    {
        get => sequence;
        set => sequence = value;
    }
    public string StartedChunk
    {
        get => startedChunk;
        set => startedChunk = value;
    }
    /// <summary>
    /// Counts completed hexes, incremented one at a time by HexCompleted.
    /// </summary>
    public int ConstructedHexes
    {
        get => constructedHexes;
        set => constructedHexes = value;
    }
    public float ProgressPercentage
    {
        get => progressPercentage;
        set => progressPercentage = value;
    }
    #endregion

    #region Backing Fields
    /// <summary>
    /// These lists are the persisted form of each record kind. Every add and remove below updates
    /// both a list and its dictionary, so the two hold the same record objects.
    /// </summary>
    [SerializeField] private List<PickupSaveData> pickups = new List<PickupSaveData>();
    [SerializeField] private List<RefinerySaveData> refineries = new List<RefinerySaveData>();
    [SerializeField] private List<ConstructionSaveData> constructions = new List<ConstructionSaveData>();
    [SerializeField] private List<SpawnerSaveData> spawners = new List<SpawnerSaveData>();
    [SerializeField] private List<MountableSaveData> mountables = new List<MountableSaveData>();
    [SerializeField] private List<MountableSpawnerSaveData> mountableSpawners = new List<MountableSpawnerSaveData>();
    [SerializeField] private List<MovableObjectSaveData> movableObjects = new List<MovableObjectSaveData>();
    [SerializeField] private List<LevelResourceSaveData> levelResources = new List<LevelResourceSaveData>();
    [SerializeField] private List<CustomTileSaveData> customTiles = new List<CustomTileSaveData>();
    [SerializeField] private bool sharkCught;
    [SerializeField] private bool krakenKilled;
    /// <summary>
    /// A fresh level starts its sequence at 1 rather than 0.
    /// </summary>
    [SerializeField] private int sequence = 1;
    /// <summary>
    /// Starts as an empty string, not null, until SetStartedChunk assigns a name.
    /// </summary>
    [SerializeField] private string startedChunk = string.Empty;
    [SerializeField] private int constructedHexes;
    [SerializeField] private float progressPercentage;
    #endregion

    #region Caches
    /// <summary>
    /// The caches are not marked SerializeField, so they hold nothing loaded from disk. Initialize
    /// fills them from the lists. A lookup made before that misses and creates a new record.
    /// </summary>
    private Dictionary<int, PickupSaveData> pickupsCache = new Dictionary<int, PickupSaveData>();
    private Dictionary<int, RefinerySaveData> refineriesCache = new Dictionary<int, RefinerySaveData>();
    private Dictionary<int, ConstructionSaveData> constructionsCache = new Dictionary<int, ConstructionSaveData>();
    private Dictionary<int, SpawnerSaveData> spawnersCache = new Dictionary<int, SpawnerSaveData>();
    private Dictionary<int, MountableSaveData> mountablesCache = new Dictionary<int, MountableSaveData>();
    private Dictionary<int, MountableSpawnerSaveData> mountableSpawnersCache = new Dictionary<int, MountableSpawnerSaveData>();
    private Dictionary<int, MovableObjectSaveData> movableObjectsCache = new Dictionary<int, MovableObjectSaveData>();
    private Dictionary<int, LevelResourceSaveData> levelResourcesCache = new Dictionary<int, LevelResourceSaveData>();
    private Dictionary<int, CustomTileSaveData> customTilesCache = new Dictionary<int, CustomTileSaveData>();
    #endregion

    #region Constructors
    public LevelSave() { }

    /// <summary>
    /// Forwards the flag unchanged to the base constructor; no level data is set here.
    /// </summary>
    public LevelSave(bool instance) : base(instance) { }

    /// <summary>
    /// Assigns the source's list references, so both instances share the same lists and record
    /// objects. The dictionaries are not copied, and the copy's caches stay empty until Initialize
    /// is called on it.
    /// </summary>
    public LevelSave(LevelSave save) : base(save)
    {
        Pickups = save.Pickups;
        Refineries = save.Refineries;
        Constructions = save.Constructions;
        Spawners = save.Spawners;
        Mountables = save.Mountables;
        MountableSpawners = save.MountableSpawners;
        MovableObjects = save.MovableObjects;
        LevelResources = save.LevelResources;
        CustomTiles = save.CustomTiles;
        KrakenKilled = save.KrakenKilled;
        Sequence = save.Sequence;
        StartedChunk = save.StartedChunk;
        ConstructedHexes = save.ConstructedHexes;
        ProgressPercentage = save.ProgressPercentage;
        SharkCought = save.SharkCought;
    }
    #endregion

    #region Saving
    /// <summary>
    /// Only the version stamp is migrated. A mismatched stored version is overwritten with Version
    /// and the file is written again; the level data itself is unchanged.
    /// </summary>
    public override void CheckBackwardsCompatibility(string data = null)
    {
        if (savedVersion == Version) return;
        savedVersion = Version;
        Save();
    }

    /// <summary>
    /// Must run after the lists are loaded (the base call comes first) and before any Get, Set or
    /// Remove call, because every lookup goes through the dictionaries rebuilt here.
    /// </summary>
    public override void Initialize(SaveManager saveManager, SaveFileInfo fileInfo, string data = null)
    {
        base.Initialize(saveManager, fileInfo, data);

        // Each block builds a new dictionary rather than clearing the old one. Dictionary.Add
        // throws ArgumentException if two records in one list share a key, so every list must hold
        // unique indexes. The reverse loop order only decides which duplicate triggers the
        // exception.
        pickupsCache = new Dictionary<int, PickupSaveData>();
        for (int i = Pickups.Count - 1; i >= 0; i--)
        {
            PickupSaveData pickupSaveData = Pickups[i];
            pickupsCache.Add(pickupSaveData.LevelElementIndex, pickupSaveData);
        }

        refineriesCache = new Dictionary<int, RefinerySaveData>();
        for (int i = Refineries.Count - 1; i >= 0; i--)
        {
            RefinerySaveData refinerySaveData = Refineries[i];
            refineriesCache.Add(refinerySaveData.LevelElementIndex, refinerySaveData);
        }

        constructionsCache = new Dictionary<int, ConstructionSaveData>();
        for (int i = Constructions.Count - 1; i >= 0; i--)
        {
            ConstructionSaveData constructionSaveData = Constructions[i];
            constructionsCache.Add(constructionSaveData.LevelElementIndex, constructionSaveData);
        }

        spawnersCache = new Dictionary<int, SpawnerSaveData>();
        for (int i = Spawners.Count - 1; i >= 0; i--)
        {
            SpawnerSaveData spawnerSaveData = Spawners[i];
            spawnersCache.Add(spawnerSaveData.LevelElementIndex, spawnerSaveData);
        }

        mountablesCache = new Dictionary<int, MountableSaveData>();
        for (int i = Mountables.Count - 1; i >= 0; i--)
        {
            MountableSaveData mountableSaveData = Mountables[i];
            // Mountables are keyed by their own Index, not a level element index.
            // GetMountableSaveData and RemoveMountable use the same key.
            mountablesCache.Add(mountableSaveData.Index, mountableSaveData);
        }

        mountableSpawnersCache = new Dictionary<int, MountableSpawnerSaveData>();
        for (int i = MountableSpawners.Count - 1; i >= 0; i--)
        {
            MountableSpawnerSaveData mountableSpawnerSaveData = MountableSpawners[i];
            mountableSpawnersCache.Add(mountableSpawnerSaveData.LevelElementIndex, mountableSpawnerSaveData);
        }

        movableObjectsCache = new Dictionary<int, MovableObjectSaveData>();
        for (int i = MovableObjects.Count - 1; i >= 0; i--)
        {
            MovableObjectSaveData movableObjectSaveData = MovableObjects[i];
            movableObjectsCache.Add(movableObjectSaveData.LevelElementIndex, movableObjectSaveData);
        }

        levelResourcesCache = new Dictionary<int, LevelResourceSaveData>();
        for (int i = LevelResources.Count - 1; i >= 0; i--)
        {
            LevelResourceSaveData levelResourceSaveData = LevelResources[i];
            levelResourcesCache.Add(levelResourceSaveData.LevelElementIndex, levelResourceSaveData);
        }

        customTilesCache = new Dictionary<int, CustomTileSaveData>();
        for (int i = CustomTiles.Count - 1; i >= 0; i--)
        {
            CustomTileSaveData customTileSaveData = CustomTiles[i];
            customTilesCache.Add(customTileSaveData.LevelElementIndex, customTileSaveData);
        }
    }

    /// <summary>
    /// With the memory-only file index every write is dropped, so the level exists only in this
    /// object. For any other index the base class does the write.
    /// </summary>
    public override void Save()
    {
        if (FileInfo.index == SaveManager.MemoryOnlyLevelFileIndex) return;
        base.Save();
    }
    #endregion

    #region Utilities
    /// <summary>
    /// Get-or-create pattern shared by all record kinds. A cache hit returns the stored object so
    /// callers can edit it in place. A miss adds a fresh record to the list and the cache and saves
    /// at once, so even a first read writes the file.
    /// </summary>
    public PickupSaveData GetPickupSaveData(int levelElementIndex)
    {
        if (pickupsCache.ContainsKey(levelElementIndex))
            return pickupsCache[levelElementIndex];

        PickupSaveData pickupSaveData = new PickupSaveData(levelElementIndex);
        Pickups.Add(pickupSaveData);
        pickupsCache.Add(levelElementIndex, pickupSaveData);

        Save();

        return pickupSaveData;
    }
    /// <summary>
    /// The first GetPickupSaveData call may create the record and save, and another save follows at
    /// the end. If the arguments are omitted, RepeatAmount becomes 0 and Completed false, not the
    /// record's initial RepeatAmount of -1.
    /// </summary>
    public void SetPickupSaveData(int levelElementIndex, bool completed = false, int repeatAmount = 0)
    {
        GetPickupSaveData(levelElementIndex).RepeatAmount = repeatAmount;
        GetPickupSaveData(levelElementIndex).Completed = completed;

        Save();
    }
    /// <summary>
    /// Clear methods empty both collections without saving; the caller decides when to write.
    /// </summary>
    public void ClearPickups()
    {
        Pickups.Clear();
        pickupsCache.Clear();
    }

    /// <summary>
    /// EnqueueRefineryProducts relies on this lookup to create a refinery record on first use.
    /// </summary>
    public RefinerySaveData GetRefinerySaveData(int levelElementIndex)
    {
        if (refineriesCache.ContainsKey(levelElementIndex))
            return refineriesCache[levelElementIndex];

        RefinerySaveData refinerySaveData = new RefinerySaveData(levelElementIndex);
        Refineries.Add(refinerySaveData);
        refineriesCache.Add(levelElementIndex, refinerySaveData);

        Save();

        return refinerySaveData;
    }
    /// <summary>
    /// Adds up the Amount of every queued entry before the record is removed. For example, a queue
    /// of (tier 1, 3) and (tier 2, 2) reports 5. An unknown index reports 0. Save runs in both
    /// cases.
    /// </summary>
    public void RemoveRefinery(int levelElementIndex, out int remainingAmount)
    {
        remainingAmount = 0;

        if (refineriesCache.ContainsKey(levelElementIndex))
        {
            for (int i = 0; i < refineriesCache[levelElementIndex].ProductQueue.Count; i++)
                remainingAmount += refineriesCache[levelElementIndex].ProductQueue[i].Amount;

            Refineries.Remove(refineriesCache[levelElementIndex]);
            refineriesCache.Remove(levelElementIndex);
        }

        Save();
    }
    /// <summary>
    /// Creates the refinery entry if needed. The amount is added to the last queued entry when its
    /// tier matches; otherwise a new entry for the tier is queued.
    /// </summary>
    public void EnqueueRefineryProducts(int levelElementIndex, int tier, int amount)
    {
        RefinerySaveData refinerySaveData = GetRefinerySaveData(levelElementIndex);
        List<RefineryQueueSaveData> productQueue = refinerySaveData.ProductQueue;
        // A queue that goes from empty to non-empty starts the refining timer at the current local
        // time in ticks.
        if (productQueue.IsNullOrEmpty())
        {
            productQueue.Add(new RefineryQueueSaveData(tier, amount));
            refinerySaveData.PreviousRefinedTime = DateTime.Now.Ticks;
        }
        else
        {
            // A non-empty queue keeps its running timer; the timer is only started here if it was
            // never set (0 or below).
            if (refinerySaveData.PreviousRefinedTime <= 0) refinerySaveData.PreviousRefinedTime = DateTime.Now.Ticks;
            // Only the last entry merges. With (1,5),(2,1) queued, enqueueing tier 2 amount 3
            // gives (1,5),(2,4). Enqueueing tier 1 amount 3 instead appends (1,3), so a tier can
            // appear more than once in the queue.
            if (productQueue[productQueue.Count - 1].Tier == tier) productQueue[productQueue.Count - 1].Amount += amount;
            else productQueue.Add(new RefineryQueueSaveData(tier, amount));
        }

        Save();
    }
    /// <summary>
    /// The lookup can create and save a record, but the dequeue itself does not save.
    /// </summary>
    public int DequeueRefineryProduct(int levelElementIndex)
    {
        return DequeueRefineryProduct(GetRefinerySaveData(levelElementIndex));
    }
    /// <summary>
    /// Takes one unit from the head entry and returns its tier, or -1 for an empty queue. The timer
    /// is reset to now only when a unit is taken. For example, head (2,3) becomes (2,2), while head
    /// (2,1) is removed; both return 2. Nothing is saved here, so callers must persist the change.
    /// </summary>
    public int DequeueRefineryProduct(RefinerySaveData refinerySaveData)
    {
        List<RefineryQueueSaveData> productQueue = refinerySaveData.ProductQueue;
        if (productQueue.IsNullOrEmpty()) return -1;
        RefineryQueueSaveData currentProduct = productQueue[0];
        refinerySaveData.PreviousRefinedTime = DateTime.Now.Ticks;
        if (currentProduct.Amount > 1)
        {
            currentProduct.Amount--;
        }
        else
        {
            // Removing the exhausted head makes the next entry the head. The tier returned below
            // is read from the removed object, which still holds it.
            productQueue.Remove(currentProduct);
        }
        return currentProduct.Tier;
    }
    public void ClearRefineries()
    {
        Refineries.Clear();
        refineriesCache.Clear();
    }

    public ConstructionSaveData GetConstructionSaveData(int levelElementIndex)
    {
        if (constructionsCache.ContainsKey(levelElementIndex))
            return constructionsCache[levelElementIndex];

        ConstructionSaveData constructionSaveData = new ConstructionSaveData(levelElementIndex);
        Constructions.Add(constructionSaveData);
        constructionsCache.Add(levelElementIndex, constructionSaveData);

        Save();

        return constructionSaveData;
    }
    /// <summary>
    /// Overwrites Stage and replaces the stored resources with one entry per dictionary key, each
    /// holding that key's currentAmount. Passing save as false skips the write and leaves it to the
    /// caller.
    /// </summary>
    public void SetConstructionData(int levelElementIndex, int stage, Dictionary<ResourceType, Construction.RequiredResource> resources, bool save = true)
    {
        ConstructionSaveData constructionSaveData = GetConstructionSaveData(levelElementIndex);
        constructionSaveData.Stage = stage;
        constructionSaveData.Resources.Clear();
        foreach (var item in resources)
        {
            constructionSaveData.Resources.Add(new ConstructionResourceData(item.Key, item.Value.currentAmount));
        }

        if (save) Save();
    }
    /// <summary>
    /// Unlocked and Completed are only ever set to true by these methods; in this file only
    /// ClearConstructions discards them.
    /// </summary>
    public void UnlockConstruction(int levelElementIndex, bool save = true)
    {
        ConstructionSaveData constructionSaveData = GetConstructionSaveData(levelElementIndex);
        constructionSaveData.Unlocked = true;

        if (save) Save();
    }
    public void CompleteConstruction(int levelElementIndex, bool save = true)
    {
        ConstructionSaveData constructionSaveData = GetConstructionSaveData(levelElementIndex);
        constructionSaveData.Completed = true;

        if (save) Save();
    }
    public void ClearConstructions()
    {
        Constructions.Clear();
        constructionsCache.Clear();
    }

    public SpawnerSaveData GetSpawnerSaveData(int levelElementIndex)
    {
        if (spawnersCache.ContainsKey(levelElementIndex))
            return spawnersCache[levelElementIndex];

        SpawnerSaveData spawnerSaveData = new SpawnerSaveData(levelElementIndex);
        Spawners.Add(spawnerSaveData);
        spawnersCache.Add(levelElementIndex, spawnerSaveData);

        Save();

        return spawnerSaveData;
    }
    /// <summary>
    /// If the spawner has no record yet, one is created with 0 deaths, saved, and then incremented
    /// to 1.
    /// </summary>
    public void IncreaseSpawnerDeaths(int levelElementIndex)
    {
        SpawnerSaveData spawnerSaveData = GetSpawnerSaveData(levelElementIndex);
        spawnerSaveData.Deaths++;

        Save();
    }
    public void UnlockSpawner(int levelElementIndex)
    {
        SpawnerSaveData spawnerSaveData = GetSpawnerSaveData(levelElementIndex);
        spawnerSaveData.Unlocked = true;

        Save();
    }
    public void ClearSpawners()
    {
        Spawners.Clear();
        spawnersCache.Clear();
    }

    /// <summary>
    /// A miss creates a record at the origin with identity rotation and saves before returning it.
    /// </summary>
    public MountableSaveData GetMountableSaveData(int mountableIndex)
    {
        if (mountablesCache.ContainsKey(mountableIndex))
            return mountablesCache[mountableIndex];

        MountableSaveData mountableSaveData = new MountableSaveData(mountableIndex);
        Mountables.Add(mountableSaveData);
        mountablesCache.Add(mountableIndex, mountableSaveData);

        Save();

        return mountableSaveData;
    }
    /// <summary>
    /// Overwrites only the pose. A record created by the lookup is saved once with its default pose
    /// and again with the new one.
    /// </summary>
    public void UpdateMountable(int mountableIndex, Vector3 position, Quaternion rotation)
    {
        MountableSaveData mountableSaveData = GetMountableSaveData(mountableIndex);
        mountableSaveData.Position = position;
        mountableSaveData.Rotation = rotation;

        Save();
    }
    /// <summary>
    /// The index must already be cached. The dictionary indexer throws KeyNotFoundException for an
    /// unknown index before anything is removed or saved.
    /// </summary>
    public void RemoveMountable(int mountableIndex)
    {
        Mountables.Remove(mountablesCache[mountableIndex]);
        mountablesCache.Remove(mountableIndex);

        Save();
    }
    /// <summary>
    /// Scans the list, not the cache, and returns the largest Index. It returns 0 for an empty list
    /// or when every index is 0 or below.
    /// </summary>
    public int GetHighestMountableIndex()
    {
        int result = 0;

        for (int i = Mountables.Count - 1; i >= 0; i--)
        {
            MountableSaveData mountableSaveData = Mountables[i];
            if (mountableSaveData.Index > result) result = mountableSaveData.Index;
        }

        return result;
    }
    public void ClearMountables()
    {
        Mountables.Clear();
        mountablesCache.Clear();
    }

    public MountableSpawnerSaveData GetMountableSpawnerSaveData(int levelElementIndex)
    {
        if (mountableSpawnersCache.ContainsKey(levelElementIndex))
            return mountableSpawnersCache[levelElementIndex];

        MountableSpawnerSaveData mountableSpawnerSaveData = new MountableSpawnerSaveData(levelElementIndex);
        MountableSpawners.Add(mountableSpawnerSaveData);
        mountableSpawnersCache.Add(levelElementIndex, mountableSpawnerSaveData);

        Save();

        return mountableSpawnerSaveData;
    }
    /// <summary>
    /// MountableIndexes is a plain list. Adding an index twice stores it twice, and removing
    /// deletes only its first occurrence. Removing an absent index changes nothing but still saves.
    /// </summary>
    public void AddMountableSpawnerMountable(int levelElementIndex, int mountableIndex)
    {
        GetMountableSpawnerSaveData(levelElementIndex).MountableIndexes.Add(mountableIndex);

        Save();
    }
    public void RemoveMountableSpawnerMountable(int levelElementIndex, int mountableIndex)
    {
        GetMountableSpawnerSaveData(levelElementIndex).MountableIndexes.Remove(mountableIndex);

        Save();
    }
    public void ClearMountableSpawners()
    {
        MountableSpawners.Clear();
        mountableSpawnersCache.Clear();
    }

    public MovableObjectSaveData GetMovableObjectSaveData(int levelElementIndex)
    {
        if (movableObjectsCache.ContainsKey(levelElementIndex))
            return movableObjectsCache[levelElementIndex];

        MovableObjectSaveData movableObjectSaveData = new MovableObjectSaveData(levelElementIndex);
        MovableObjects.Add(movableObjectSaveData);
        movableObjectsCache.Add(levelElementIndex, movableObjectSaveData);

        Save();

        return movableObjectSaveData;
    }
    /// <summary>
    /// A record created by the lookup starts with zero scale and identity rotation until these
    /// values are written.
    /// </summary>
    public void UpdateMovableObject(int levelElementIndex, Vector3 scale, Vector3 position, Quaternion rotation)
    {
        MovableObjectSaveData movableObjectSaveData = GetMovableObjectSaveData(levelElementIndex);
        movableObjectSaveData.Scale = scale;
        movableObjectSaveData.Position = position;
        movableObjectSaveData.Rotation = rotation;

        Save();
    }

    /// <summary>
    /// totalHealth is used only as the starting Health when a record is created; an existing record
    /// is returned unchanged.
    /// </summary>
    public LevelResourceSaveData GetLevelResourceSaveData(int levelElementIndex, float totalHealth)
    {
        if (levelResourcesCache.ContainsKey(levelElementIndex))
            return levelResourcesCache[levelElementIndex];

        LevelResourceSaveData levelResourceSaveData = new LevelResourceSaveData(levelElementIndex, totalHealth);
        LevelResources.Add(levelResourceSaveData);
        levelResourcesCache.Add(levelElementIndex, levelResourceSaveData);

        Save();

        return levelResourceSaveData;
    }
    /// <summary>
    /// An unknown index is ignored, but the save flag is still honoured.
    /// </summary>
    public void DeleteLevelResourceSaveData(int levelElementIndex, bool save = true)
    {
        if (levelResourcesCache.ContainsKey(levelElementIndex))
        {
            LevelResources.Remove(levelResourcesCache[levelElementIndex]);
            levelResourcesCache.Remove(levelElementIndex);
        }

        if (save) Save();
    }
    public void SetLevelResourceSaveData(int levelElementIndex, double regenerationDuration, double regenerationEndTime, float health, bool save = true)
    {
        // Passing health to the lookup gives a newly created record that health at once. It is
        // assigned again below for records that already existed.
        LevelResourceSaveData levelResourceSaveData = GetLevelResourceSaveData(levelElementIndex, health);
        levelResourceSaveData.RegenerationDuration = regenerationDuration;
        levelResourceSaveData.RegenerationEndTime = regenerationEndTime;
        levelResourceSaveData.Health = health;

        if (save) Save();
    }
    /// <summary>
    /// Only Health changes. Regeneration values keep their stored values, or 0 for a new record.
    /// </summary>
    public void SetLevelResourceHealth(int levelElementIndex, float health, bool save = true)
    {
        LevelResourceSaveData levelResourceSaveData = GetLevelResourceSaveData(levelElementIndex, health);
        levelResourceSaveData.Health = health;

        if (save) Save();
    }

    public CustomTileSaveData GetCustomTileSaveData(int levelElementIndex)
    {
        if (customTilesCache.ContainsKey(levelElementIndex))
            return customTilesCache[levelElementIndex];

        CustomTileSaveData customTileSaveData = new CustomTileSaveData(levelElementIndex);
        CustomTiles.Add(customTileSaveData);
        customTilesCache.Add(levelElementIndex, customTileSaveData);

        Save();

        return customTileSaveData;
    }
    /// <summary>
    /// With no record there is no work and no save, even when save is true. When firstStage is
    /// true, the tile's content fields are reset (resource, slave, refinery, decorations, extra
    /// content) and DataAddress, Stage, State, node data and the remaining fields are kept.
    /// Otherwise the whole record is removed from both collections.
    /// </summary>
    public void ClearCustomTileSaveData(int levelElementIndex, bool firstStage, bool save = true)
    {
        if (!customTilesCache.ContainsKey(levelElementIndex)) return;
        CustomTileSaveData customTileSaveData = customTilesCache[levelElementIndex];
        if (firstStage)
        {
            // -1 matches the field's initial value for ExtraContentIndex.
            customTileSaveData.ExtraContentIndex = -1;
            customTileSaveData.DecorationKeys.Clear();
            customTileSaveData.ResourceKey = string.Empty;
            customTileSaveData.ResourceTier = 0;
            customTileSaveData.ResourceUpgrade = 0;
            customTileSaveData.SlaveKey = string.Empty;
            customTileSaveData.SlaveLastSimulationTime = 0;
            customTileSaveData.SlaveToolUpgrade = 0;
            customTileSaveData.SlaveCapacityUpgrade = 0;
            customTileSaveData.SlaveRangeUpgrade = 0;
            // Fresh lists are assigned rather than cleared, so any outside reference to the old
            // lists keeps its contents.
            customTileSaveData.SlaveGatheredResources = new List<ResourceSaveData>();
            customTileSaveData.SlaveDeliveredResources = new List<ResourceSaveData>();
            customTileSaveData.RefineryKey = string.Empty;
        }
        else
        {
            CustomTiles.Remove(customTileSaveData);
            customTilesCache.Remove(levelElementIndex);
        }

        if (save) Save();
    }
    /// <summary>
    /// Stage and State start at -1 on a new record; in this file this method is where they are set,
    /// together with DataAddress.
    /// </summary>
    public void SetCustomTileSaveData(int levelElementIndex, string dataAddress, int stage, int state, bool save = true)
    {
        CustomTileSaveData customTileSaveData = GetCustomTileSaveData(levelElementIndex);
        customTileSaveData.DataAddress = dataAddress;
        customTileSaveData.Stage = stage;
        customTileSaveData.State = state;

        if (save) Save();
    }
    /// <summary>
    /// Sets tier and upgrade together; SetCustomTileResourceUpgrade changes the upgrade alone.
    /// </summary>
    public void SetCustomTileResourceData(int levelElementIndex, int resourceTier, int resourceUpgrade, bool save = true)
    {
        CustomTileSaveData customTileSaveData = GetCustomTileSaveData(levelElementIndex);
        customTileSaveData.ResourceTier = resourceTier;
        customTileSaveData.ResourceUpgrade = resourceUpgrade;

        if (save) Save();
    }
    public void SetCustomTileResourceUpgrade(int levelElementIndex, int resourceUpgrade, bool save = true)
    {
        CustomTileSaveData customTileSaveData = GetCustomTileSaveData(levelElementIndex);
        customTileSaveData.ResourceUpgrade = resourceUpgrade;

        if (save) Save();
    }
    /// <summary>
    /// Each slave upgrade setter writes one level value, creating the tile record first if it is
    /// missing.
    /// </summary>
    public void SetCustomTileSlaveToolUpgrade(int levelElementIndex, int slaveToolUpgrade, bool save = true)
    {
        CustomTileSaveData customTileSaveData = GetCustomTileSaveData(levelElementIndex);
        customTileSaveData.SlaveToolUpgrade = slaveToolUpgrade;

        if (save) Save();
    }
    public void SetCustomTileSlaveCapacityUpgrade(int levelElementIndex, int slaveCapacityUpgrade, bool save = true)
    {
        CustomTileSaveData customTileSaveData = GetCustomTileSaveData(levelElementIndex);
        customTileSaveData.SlaveCapacityUpgrade = slaveCapacityUpgrade;

        if (save) Save();
    }
    public void SetCustomTileSlaveRangeUpgrade(int levelElementIndex, int slaveRangeUpgrade, bool save = true)
    {
        CustomTileSaveData customTileSaveData = GetCustomTileSaveData(levelElementIndex);
        customTileSaveData.SlaveRangeUpgrade = slaveRangeUpgrade;

        if (save) Save();
    }
    /// <summary>
    /// Searches the tile's gathered list by resource type. A miss appends an entry with amount 0
    /// and saves only if save is true. Creating the tile record itself can still save whatever the
    /// flag says.
    /// </summary>
    public ResourceSaveData GetCustomTileSlaveGatheredResource(int levelElementIndex, ResourceType type, bool save = true)
    {
        List<ResourceSaveData> resources = GetCustomTileSaveData(levelElementIndex).SlaveGatheredResources;
        for (int i = resources.Count - 1; i >= 0; i--)
        {
            ResourceSaveData resourceSaveData = resources[i];
            if (resourceSaveData.Type == type) return resourceSaveData;
        }

        ResourceSaveData result = new ResourceSaveData(type, 0);
        resources.Add(result);

        if (save) Save();

        return result;
    }
    /// <summary>
    /// Same lookup as the gathered variant, applied to the delivered list.
    /// </summary>
    public ResourceSaveData GetCustomTileSlaveDeliveredResource(int levelElementIndex, ResourceType type, bool save = true)
    {
        List<ResourceSaveData> resources = GetCustomTileSaveData(levelElementIndex).SlaveDeliveredResources;
        for (int i = resources.Count - 1; i >= 0; i--)
        {
            ResourceSaveData resourceSaveData = resources[i];
            if (resourceSaveData.Type == type) return resourceSaveData;
        }

        ResourceSaveData result = new ResourceSaveData(type, 0);
        resources.Add(result);

        if (save) Save();

        return result;
    }
    /// <summary>
    /// Passes false so the lookup does not write before the amount changes. The sum may go
    /// negative, and any result of 0 or below removes the entry. For example, 3 plus -3 gives 0 and
    /// drops it, and 2 plus -5 drops it as well.
    /// </summary>
    public void AddCustomTileSlaveGatheredResource(int levelElementIndex, ResourceType type, int amount, bool save = true)
    {
        ResourceSaveData resourceSaveData = GetCustomTileSlaveGatheredResource(levelElementIndex, type, false);
        resourceSaveData.Amount += amount;

        if (resourceSaveData.Amount <= 0)
            GetCustomTileSaveData(levelElementIndex).SlaveGatheredResources.Remove(resourceSaveData);

        if (save) Save();
    }
    /// <summary>
    /// Same rules as the gathered variant, applied to the delivered list.
    /// </summary>
    public void AddCustomTileSlaveDeliveredResource(int levelElementIndex, ResourceType type, int amount, bool save = true)
    {
        ResourceSaveData resourceSaveData = GetCustomTileSlaveDeliveredResource(levelElementIndex, type, false);
        resourceSaveData.Amount += amount;

        if (resourceSaveData.Amount <= 0)
            GetCustomTileSaveData(levelElementIndex).SlaveDeliveredResources.Remove(resourceSaveData);

        if (save) Save();
    }
    /// <summary>
    /// Stores the caller's array reference, so later changes to that array show up in the record.
    /// </summary>
    public void SetCustomTileBlockedNodes(int levelElementIndex, int[] blockedNodeIndexes, bool save = true)
    {
        CustomTileSaveData customTileSaveData = GetCustomTileSaveData(levelElementIndex);
        customTileSaveData.BlockedNodes = blockedNodeIndexes;

        if (save) Save();
    }
    /// <summary>
    /// Rebuilds the whole node list from the dictionary, keying each entry by the resource's
    /// ElementIndex. Each resource's index list is stored by reference, not copied.
    /// </summary>
    public void SetCustomTileDynamicNodes(int levelElementIndex, Dictionary<Resource, List<int>> dynamicNodeIndexes, bool save = true)
    {
        List<CustomTileDynamicNodeData> dynamicNodeData = new List<CustomTileDynamicNodeData>();
        
        foreach (var item in dynamicNodeIndexes)
        {
            dynamicNodeData.Add(new CustomTileDynamicNodeData(item.Key.ElementIndex, item.Value));
        }

        CustomTileSaveData customTileSaveData = GetCustomTileSaveData(levelElementIndex);
        customTileSaveData.DynamicNodes = dynamicNodeData;

        if (save) Save();
    }
    /// <summary>
    /// Each of these level-wide updates saves immediately.
    /// </summary>
    public void IncreaseSequence()
    {
        Sequence++;
        Save();
    }
    public void SetStartedChunk(string name)
    {
        StartedChunk = name;
        Save();
    }
    public void HexCompleted()
    {
        ConstructedHexes++;
        Save();
    }
    /// <summary>
    /// Sets the flag behind SharkCought. Nothing in this file sets it back to false.
    /// </summary>
    public void DisableShark()
    {
        SharkCought = true;
        Save();
    }
    #endregion

    #region Classes
    /// <summary>
    /// RepeatAmount starts at -1 for a new record. EndTime is stored and loaded, but this file
    /// never assigns it.
    /// </summary>
    [Serializable]
    public class PickupSaveData
    {
        [SerializeField] private int levelElementIndex;
        [SerializeField] private int repeatAmount = -1;
        [SerializeField] private bool completed;
        [SerializeField] private double endTime;

        public int LevelElementIndex { get => levelElementIndex; set => levelElementIndex = value; }
        public bool Completed { get => completed; set => completed = value; }
        public int RepeatAmount { get => repeatAmount; set => repeatAmount = value; }
        public double EndTime { get => endTime; set => endTime = value; }

        public PickupSaveData(int levelElementIndex)
        {
            LevelElementIndex = levelElementIndex;
        }
    }

    /// <summary>
    /// PreviousRefinedTime holds DateTime.Now ticks, and 0 means the timer was never started.
    /// ProductQueue is consumed from index 0.
    /// </summary>
    [Serializable]
    public class RefinerySaveData
    {
        [SerializeField] private int levelElementIndex;
        [SerializeField] private List<RefineryQueueSaveData> productQueue = new List<RefineryQueueSaveData>();
        [SerializeField] private long previousRefinedTime;

        public int LevelElementIndex { get => levelElementIndex; set => levelElementIndex = value; }
        public long PreviousRefinedTime { get => previousRefinedTime; set => previousRefinedTime = value; }
        public List<RefineryQueueSaveData> ProductQueue { get => productQueue; set => productQueue = value; }

        public RefinerySaveData(int levelElementIndex)
        {
            LevelElementIndex = levelElementIndex;
        }
    }

    /// <summary>
    /// One run of products of the same tier. Amount counts units, and DequeueRefineryProduct
    /// removes the entry when its last unit is taken.
    /// </summary>
    [Serializable]
    public class RefineryQueueSaveData
    {
        [SerializeField] private int tier;
        [SerializeField] private int amount;

        public int Tier { get => tier; set => tier = value; }
        public int Amount { get => amount; set => amount = value; }

        public RefineryQueueSaveData(int tier, int amount)
        {
            Tier = tier;
            Amount = amount;
        }
    }

    [Serializable]
    public class ConstructionSaveData
    {
        [SerializeField] private int levelElementIndex;
        [SerializeField] private int stage;
        [SerializeField] private bool unlocked;
        [SerializeField] private bool completed;
        [SerializeField] private List<ConstructionResourceData> resources = new List<ConstructionResourceData>();

        public int LevelElementIndex { get => levelElementIndex; set => levelElementIndex = value; }
        public int Stage { get => stage; set => stage = value; }
        public bool Unlocked { get => unlocked; set => unlocked = value; }
        public bool Completed { get => completed; set => completed = value; }
        public List<ConstructionResourceData> Resources { get => resources; set => resources = value; }

        public ConstructionSaveData(int levelElementIndex)
        {
            LevelElementIndex = levelElementIndex;
        }
    }

    /// <summary>
    /// Holds one resource type and the amount copied from
    /// Construction.RequiredResource.currentAmount in SetConstructionData.
    /// </summary>
    [Serializable]
    public class ConstructionResourceData
    {
        [SerializeField] private ResourceType type;
        [SerializeField] private int amount;

        public ResourceType Type { get => type; set => type = value; }
        public int Amount { get => amount; set => amount = value; }

        public ConstructionResourceData(ResourceType type, int amount)
        {
            Type = type;
            Amount = amount;
        }
    }

    [Serializable]
    public class SpawnerSaveData
    {
        [SerializeField] private int levelElementIndex;
        [SerializeField] private int deaths;
        [SerializeField] private bool unlocked;

        public int LevelElementIndex { get => levelElementIndex; set => levelElementIndex = value; }
        public int Deaths { get => deaths; set => deaths = value; }
        public bool Unlocked { get => unlocked; set => unlocked = value; }

        public SpawnerSaveData(int levelElementIndex)
        {
            LevelElementIndex = levelElementIndex;
        }
    }

    /// <summary>
    /// Keyed by Index, which is separate from level element indexes; GetHighestMountableIndex
    /// reports the largest one in use.
    /// </summary>
    [Serializable]
    public class MountableSaveData
    {
        [SerializeField] private int index;
        [SerializeField] private Vector3 position;
        [SerializeField] private Quaternion rotation = Quaternion.identity;

        public int Index { get => index; set => index = value; }
        public Vector3 Position { get => position; set => position = value; }
        public Quaternion Rotation { get => rotation; set => rotation = value; }

        public MountableSaveData(int mountableIndex)
        {
            Index = mountableIndex;
        }
    }

    /// <summary>
    /// Lists the mountable indexes tied to one spawner element; duplicates are allowed because the
    /// list is not checked.
    /// </summary>
    [Serializable]
    public class MountableSpawnerSaveData
    {
        [SerializeField] private int levelElementIndex;
        [SerializeField] private List<int> mountableIndexes = new List<int>();

        public int LevelElementIndex { get => levelElementIndex; set => levelElementIndex = value; }
        public List<int> MountableIndexes { get => mountableIndexes; set => mountableIndexes = value; }

        public MountableSpawnerSaveData(int levelElementIndex)
        {
            LevelElementIndex = levelElementIndex;
        }
    }

    [Serializable]
    public class MovableObjectSaveData
    {
        [SerializeField] private int levelElementIndex;
        [SerializeField] private Vector3 scale;
        [SerializeField] private Vector3 position;
        [SerializeField] private Quaternion rotation = Quaternion.identity;

        public int LevelElementIndex { get => levelElementIndex; set => levelElementIndex = value; }
        public Vector3 Scale { get => scale; set => scale = value; }
        public Vector3 Position { get => position; set => position = value; }
        public Quaternion Rotation { get => rotation; set => rotation = value; }

        public MovableObjectSaveData(int levelElementIndex)
        {
            LevelElementIndex = levelElementIndex;
        }
    }

    /// <summary>
    /// RegenerationDuration and RegenerationEndTime stay 0 until SetLevelResourceSaveData writes
    /// them.
    /// </summary>
    [Serializable]
    public class LevelResourceSaveData
    {
        [SerializeField] private int levelElementIndex;
        [SerializeField] private float health;
        [SerializeField] private double regenerationDuration;
        [SerializeField] private double regenerationEndTime;

        public int LevelElementIndex { get => levelElementIndex; set => levelElementIndex = value; }
        public float Health { get => health; set => health = value; }
        public double RegenerationDuration { get => regenerationDuration; set => regenerationDuration = value; }
        public double RegenerationEndTime { get => regenerationEndTime; set => regenerationEndTime = value; }

        public LevelResourceSaveData(int levelElementIndex, float health)
        {
            LevelElementIndex = levelElementIndex;
            Health = health;
        }
    }

    /// <summary>
    /// Stage, State and ExtraContentIndex default to -1. String fields are null when a record is
    /// built by the constructor, but ClearCustomTileSaveData resets ResourceKey, SlaveKey and
    /// RefineryKey to empty strings.
    /// </summary>
    [Serializable]
    public class CustomTileSaveData
    {
        [SerializeField] private int levelElementIndex;
        [SerializeField] private string dataAddress;
        [SerializeField] private int stage = -1;
        [SerializeField] private int state = -1;
        [SerializeField] private float contentRotation;
        [SerializeField] private int underConstructionEndTime;
        [SerializeField] private int underConstructionDuration;
        [SerializeField] private int variantIndex;
        [SerializeField] private int extraContentIndex = -1;
        [SerializeField] private List<string> decorationKeys = new List<string>();
        [SerializeField] private string resourceKey;
        [SerializeField] private int resourceTier;
        [SerializeField] private int resourceUpgrade;
        [SerializeField] private string slaveKey;
        [SerializeField] private int slaveLastSimulationTime;
        [SerializeField] private int slaveToolUpgrade;
        [SerializeField] private int slaveCapacityUpgrade;
        [SerializeField] private int slaveRangeUpgrade;
        [SerializeField] private List<ResourceSaveData> slaveGatheredResources = new List<ResourceSaveData>();
        [SerializeField] private List<ResourceSaveData> slaveDeliveredResources = new List<ResourceSaveData>();
        [SerializeField] private string refineryKey;
        [SerializeField] private int[] blockedNodeIndexes;
        [SerializeField] private List<CustomTileDynamicNodeData> dynamicNodeData = new List<CustomTileDynamicNodeData>();

        public int LevelElementIndex { get => levelElementIndex; set => levelElementIndex = value; }
        public string DataAddress { get => dataAddress; set => dataAddress = value; }
        public int Stage { get => stage; set => stage = value; }
        public int State { get => state; set => state = value; }
        public float ContentRotation { get => contentRotation; set => contentRotation = value; }
        public int UnderConstructionEndTime { get => underConstructionEndTime; set => underConstructionEndTime = value; }
        public int UnderConstructionDuration { get => underConstructionDuration; set => underConstructionDuration = value; }
        public int VariantIndex { get => variantIndex; set => variantIndex = value; }
        public int ExtraContentIndex { get => extraContentIndex; set => extraContentIndex = value; }
        public List<string> DecorationKeys { get => decorationKeys; set => decorationKeys = value; }
        public string ResourceKey { get => resourceKey; set => resourceKey = value; }
        public int ResourceTier { get => resourceTier; set => resourceTier = value; }
        public int ResourceUpgrade { get => resourceUpgrade; set => resourceUpgrade = value; }
        public string SlaveKey { get => slaveKey; set => slaveKey = value; }
        public int SlaveLastSimulationTime { get => slaveLastSimulationTime; set => slaveLastSimulationTime = value; }
        public int SlaveToolUpgrade { get => slaveToolUpgrade; set => slaveToolUpgrade = value; }
        public int SlaveCapacityUpgrade { get => slaveCapacityUpgrade; set => slaveCapacityUpgrade = value; }
        public int SlaveRangeUpgrade { get => slaveRangeUpgrade; set => slaveRangeUpgrade = value; }
        public List<ResourceSaveData> SlaveGatheredResources { get => slaveGatheredResources; set => slaveGatheredResources = value; }
        public List<ResourceSaveData> SlaveDeliveredResources { get => slaveDeliveredResources; set => slaveDeliveredResources = value; }
        public string RefineryKey { get => refineryKey; set => refineryKey = value; }
        public int[] BlockedNodes { get => blockedNodeIndexes; set => blockedNodeIndexes = value; }
        public List<CustomTileDynamicNodeData> DynamicNodes { get => dynamicNodeData; set => dynamicNodeData = value; }

        public CustomTileSaveData(int levelElementIndex)
        {
            LevelElementIndex = levelElementIndex;
        }
    }

    /// <summary>
    /// The constructor's levelElementIndex argument is stored as ResourceElementIndex.
    /// SetCustomTileDynamicNodes passes a Resource's ElementIndex there.
    /// </summary>
    [Serializable]
    public class CustomTileDynamicNodeData
    {
        [SerializeField] private int resourceElementIndex;
        [SerializeField] private List<int> pathNodeIndexes;
        public int ResourceElementIndex { get => resourceElementIndex; set => resourceElementIndex = value; }
        public List<int> PathNodeIndexes { get => pathNodeIndexes; set => pathNodeIndexes = value; }

        public CustomTileDynamicNodeData(int levelElementIndex, List<int> pathNodeIndexes)
        {
            this.resourceElementIndex = levelElementIndex;
            this.pathNodeIndexes = pathNodeIndexes;
        }
    }
    #endregion
}
