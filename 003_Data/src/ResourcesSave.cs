/*
 * Keeps a save slot's resource counts. The serialized list r is the stored form, and Initialize
 * indexes it into ResourceCache by type, so every later addition goes into both collections.
 * Queued resources live only in memory in ResourcesQueued and count toward GetResourceAmount until
 * applied. Changes call Save, which only flags the save as ready, and raise EventManager events so
 * listeners can refresh.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ResourceSave : SaveBase
{
    public static string Version => "1.0.0";

    /// <summary>
    /// Depends on the SaveManager.I singleton and the current slot index, giving each slot its own
    /// directory.
    /// </summary>
    public static string FileDirectory => $"{SaveManager.I.RemoteDirectory}/{SaveManager.I.Settings.SaveSlotIndex}";
    public static string FileName => $"ResourcesSaveData";

    /// <summary>
    /// JsonUtility stores only this list; the properties, dictionaries and queue are rebuilt or
    /// start empty after loading.
    /// </summary>
    [SerializeField] List<ResourceSaveData> r = new List<ResourceSaveData>();

    /// <summary>
    /// The types whose amounts CheckIfTooMuch inspects.
    /// </summary>
    private List<ResourceType> CheatCheckList = new List<ResourceType>()
    { ResourceType.Needle, ResourceType.Thread, ResourceType.Pen, ResourceType.Wood, ResourceType.Screw};

    public List<ResourceSaveData> Resources { get { return r; } set { r = value; } }
    public Dictionary<ResourceType, ResourceSaveData> ResourceCache { get; private set; }

    public int ResourcesQueueIndex { get; private set; }
    /// <summary>
    /// The counter only grows, even through ClearResources, so queue indexes stay unique for the
    /// life of this object.
    /// </summary>
    public Dictionary<int, ResourceSaveData> ResourcesQueued { get; private set; } = new Dictionary<int, ResourceSaveData>();

    public ResourceSave() { }
    public ResourceSave(bool instance) : base(instance) { }

    public override void CheckBackwardsCompatibility(string data = null)
    {
    }

    public override void Initialize(SaveManager saveManager, SaveFileInfo fileInfo, string data = null)
    {
        base.Initialize(saveManager, fileInfo, data);

        ResourceCache = new Dictionary<ResourceType, ResourceSaveData>();

        // Each type may appear in the list once at most, because Dictionary.Add throws on a
        // duplicate key and would abort Initialize.
        for (int i = Resources.Count - 1; i >= 0; i--)
        {
            ResourceSaveData resource = Resources[i];

            ResourceCache.Add(resource.Type, resource);

            // Keeps Total at or above Amount; for example, Amount 50 with Total 30 becomes Total
            // 50 and marks the save ready.
            if (resource.Amount > resource.Total)
            {
                resource.Total = resource.Amount;
                Save();
            }
        }
        // Runs after the cache is built because CheckIfTooMuch reads ResourceCache.
        RunCoal();
    }

    public override void RunCoal()
    {
        base.RunCoal();

        if (CheckIfTooMuch())
        {
            ClearResources();
            // Everything, including the queue, is cleared first, then 404 Coal is added, saved,
            // counted in the total, and announced.
            AddResource(ResourceType.Coal, 404, true, true, true);
        }
    }

    /// <summary>
    /// Creates a missing type with amount 0 on first access; save false lets callers batch several
    /// changes into one Save.
    /// </summary>
    public ResourceSaveData GetResource(ResourceType type, bool save = true)
    {
        if (ResourceCache.ContainsKey(type))
            return ResourceCache[type];

        var resource = new ResourceSaveData(type, 0);
        Resources.Add(resource);
        ResourceCache.Add(type, resource);

        if (save)
            Save();

        return resource;

    }

    public int GetResourceAmount(ResourceType type)
    {
        // Includes pending queue entries. For example, stored 5 plus queued 3 and 2 gives 10. The
        // lookup may also create an entry and flag a save.
        return GetResource(type).Amount + GetQueuedResourcesAmount(type);
    }

    public void AddResource(ResourceType type, int amount, bool save = true, bool refreshResources = true, bool addToTotal = true)
    {
        var resource = GetResource(type, false);
        // Clamps at zero, so Amount 3 plus -5 gives 0. Total only ever grows, through AddTotal.
        resource.Amount = Mathf.Max(0, resource.Amount + amount);

        if (addToTotal)
            AddTotal(type, amount, false);

        if (save)
            Save();

        if (refreshResources == false)
            return;

        // Coin skips OnActiveResourcesChanged but still gets the other two events.
        if (type != ResourceType.Coin)
            EventManager.Events.OnActiveResourcesChanged.Invoke(new ResourceType[] { type });

        // RefreshResources is indexed by the enum's int value and needs an entry for every
        // ResourceType.
        EventManager.Events.RefreshResources[(int)type].Invoke();
        EventManager.Events.ResourceCountChanged.Invoke(type);
    }

    /// <summary>
    /// Does not call Save itself; callers decide when the removal is persisted.
    /// </summary>
    public void ClearResource(ResourceType type)
    {
        if (ResourceCache.ContainsKey(type) == false)
            return;

        Resources.Remove(ResourceCache[type]);
        ResourceCache.Remove(type);

        EventManager.Events.RefreshResources[(int)type].Invoke();
        EventManager.Events.ResourceCountChanged.Invoke(type);
    }

    public void ClearResources()
    {
        // Casts each index from 0 to count-1 to ResourceType, which matches only if the enum
        // values run consecutively from 0.
        for (int i = System.Enum.GetValues(typeof(ResourceType)).Length - 1; i >= 0; i--)
            ClearResource((ResourceType)i);

        ResourcesQueued.Clear();
    }

    private bool CheckIfTooMuch()
    {
        // Never triggers in debug builds.
        if (Debug.isDebugBuild)
            return false;

        for (int i = CheatCheckList.Count - 1; i >= 0; i--)
        {
            // Any listed type above 10 triggers the reset in RunCoal.
            if (ResourceCache.ContainsKey(CheatCheckList[i]) && ResourceCache[CheatCheckList[i]].Amount > 10)
                return true;
        }
        return false;
    }

    public void ClearResourcesExcept(ResourceType type)
    {
        for (int i = System.Enum.GetValues(typeof(ResourceType)).Length - 1; i >= 0; i--)
        {
            // Only the given type survives, but the whole queue is still cleared.
            if (i != (int)type)
                ClearResource((ResourceType)i);
        }

        ResourcesQueued.Clear();
    }

    public int EnqueueResource(ResourceType type, int amount, bool refreshResources = true)
    {
        // Post-increment, so the first call returns 0 and the next 1.
        int queueIndex = ResourcesQueueIndex++;

        ResourcesQueued.Add(queueIndex, new ResourceSaveData(type, amount));

        if (refreshResources)
        {
            if (type != ResourceType.Coin)
                EventManager.Events.OnActiveResourcesChanged.Invoke(new ResourceType[] { type });

            EventManager.Events.RefreshResources[(int)type].Invoke();
            EventManager.Events.ResourceCountChanged.Invoke(type);
        }

        return queueIndex;
    }

    /// <summary>
    /// An unknown index is ignored. With refreshResources true, AddResource raises the events and
    /// they are raised again below, so listeners get each one twice.
    /// </summary>
    public void ApplyQueuedResource(int queueIndex, bool save = true, bool addToTotal = false, bool refreshResources = true)
    {
        if (ResourcesQueued.ContainsKey(queueIndex) == false)
            return;

        ResourceSaveData resource = ResourcesQueued[queueIndex];
        ResourceType type = resource.Type;

        AddResource(type, resource.Amount, save, refreshResources, addToTotal);
        ResourcesQueued.Remove(queueIndex);

        if (refreshResources)
        {
            if (type != ResourceType.Coin)
                EventManager.Events.OnActiveResourcesChanged.Invoke(new ResourceType[] { type });

            EventManager.Events.RefreshResources[(int)type].Invoke();
            EventManager.Events.ResourceCountChanged.Invoke(type);
        }
    }

    public void ApplyQueuedResources(int[] queueIndexes, bool addToTotal = false)
    {
        // Per-item saves and events are turned off, and one Save follows the batch; no events are
        // raised.
        for (int i = 0; i < queueIndexes.Length; i++)
        {
            ApplyQueuedResource(queueIndexes[i], addToTotal: addToTotal, save: false, refreshResources: false);
        }

        Save();
    }

    public void ClearQueue()
    {
        ResourcesQueued.Clear();
        Save();
    }

    public int GetQueuedResourcesAmount(ResourceType type)
    {
        int amount = 0;

        foreach (var item in ResourcesQueued)
        {
            var resourceData = item.Value;

            if (resourceData.Type == type)
                amount += resourceData.Amount;
        }

        return amount;
    }

    public void AddTotal(ResourceType type, int amount, bool save)
    {
        // Zero or negative amounts are ignored, so spending never lowers Total.
        if (amount <= 0)
            return;

        var resource = GetResource(type, false);
        resource.Total += amount;

        if (save == false)
            return;

        Save();
    }

    public int GetTotal(ResourceType type)
    {
        // Passes save true, so asking for the total of an unseen type creates it and flags a save.
        return GetResource(type, true).Total;
    }
}

[System.Serializable]
public class ResourceSaveData
{
    /// <summary>
    /// These short names are the JSON keys; renaming them stops old saves from loading. c holds
    /// Total.
    /// </summary>
    [SerializeField] int t;
    [SerializeField] int a;
    [SerializeField] int c;

    public ResourceType Type { get { return (ResourceType)t; } set { t = (int)value; } }
    public int Total { get { return c; } set { c = value; } }
    public int Amount { get { return a; } set { a = value; } }

    public ResourceSaveData(ResourceType type, int amount = 0)
    {
        t = (int)type;
        a = amount;
    }

    /// <summary>
    /// Copies type and amount only; Total starts at 0.
    /// </summary>
    public ResourceSaveData(ResourceInfo resource) : this(resource.Type, resource.Amount)
    {
    }
}
