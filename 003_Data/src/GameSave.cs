/*
 * Holds one save slot's game progress: current, previous and unlocked level, milestone and
 * tutorial indices, lists of cutscene and free-refinery names, a return point, and per-refinery
 * tier and upgrade records. Short-named serialized fields are exposed through properties.
 * Initialize builds two dictionaries keyed by RefineryType from the serialized lists, and the
 * refinery getters read through these caches. A getter that finds no record creates one, adds it
 * to both list and cache, and saves. The Clear methods empty list and cache together without
 * saving.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GameSave : SaveBase
{
    public GameSave() : base() { }
    public GameSave(bool instance) : base(instance) { }

    /// <summary>
    /// Lists and the ReturnPoint are assigned by reference, so the copy shares them with the
    /// source. The two caches are not copied and stay empty until Initialize runs.
    /// </summary>
    public GameSave(GameSave save) : base(save)
    {
        CurrentLevel = save.CurrentLevel;
        PreviousLevel = save.PreviousLevel;
        UnlockedLevel = save.UnlockedLevel;
        MilestoneIndex = save.MilestoneIndex;
        TutorialStepIndex = save.TutorialStepIndex;
        ActionTypeSelected = save.ActionTypeSelected;
        RefineryTiersData = save.RefineryTiersData;
        ReturnPointValue = save.ReturnPointValue;
        CutscenesPlayed = save.CutscenesPlayed;
        FreeRefineries = save.FreeRefineries;
        RefineryUpgrades = save.RefineryUpgrades;
        LastVersion = save.LastVersion;
    }

    /// <summary>
    /// Starts at 1 while the other ints start at 0, so a fresh save begins at milestone index 1.
    /// </summary>
    [SerializeField] private int mi = 1;
    [SerializeField] private int a;
    [SerializeField] private int c;
    [SerializeField] private int b;
    [SerializeField] private int t;
    [SerializeField] private bool aTS;
    [SerializeField] private List<RefineryTiersSaveData> k = new List<RefineryTiersSaveData>();
    [SerializeField] private ReturnPoint rp = new ReturnPoint();
    [SerializeField] private string lv;
    [SerializeField] private List<string> cs = new List<string>();
    [SerializeField] private List<string> fr = new List<string>();
    [SerializeField] private List<RefineryUpgrade> ru = new List<RefineryUpgrade>();

    public static string Version => "1.0.0";
    /// <summary>
    /// Read from SaveManager.I on every access, so changing SaveSlotIndex changes the directory
    /// used from then on.
    /// </summary>
    public static string FileDirectory => $"{SaveManager.I.RemoteDirectory}/{SaveManager.I.Settings.SaveSlotIndex}";
    public static string FileName => "SaveData";

    public int CurrentLevel { get => a; set => a = value; }
    public int PreviousLevel { get => b; set => b = value; }
    public int UnlockedLevel { get => c; set => c = value; }
    public int MilestoneIndex { get => mi; set => mi = value; }
    public int TutorialStepIndex { get => t; set => t = value; }
    public bool ActionTypeSelected { get => aTS; set => aTS = value; }
    public List<RefineryTiersSaveData> RefineryTiersData { get => k; set => k = value; }
    public ReturnPoint ReturnPointValue { get => rp; set => rp = value; }
    public List<string> CutscenesPlayed { get => cs; set => cs = value; }
    public List<string> FreeRefineries { get => fr; set => fr = value; }
    public List<RefineryUpgrade> RefineryUpgrades { get => ru; set => ru = value; }
    public string LastVersion { get => lv; set => lv = value; }

    /// <summary>
    /// This is a cache of the tiers data.
    /// </summary>
    private Dictionary<RefineryType, RefineryTiersSaveData> _refineryTiersDataCache = new Dictionary<RefineryType, RefineryTiersSaveData>();
    private Dictionary<RefineryType, RefineryUpgrade> _refineryUpgradesDataCache = new Dictionary<RefineryType, RefineryUpgrade>();

    public override void CheckBackwardsCompatibility(string data = null)
    {
        // no updates, return
        if (savedVersion == Version)
            return;

        // A differing version is only restamped and saved; no stored data is migrated.
        savedVersion = Version;
        Save();
    }

    public override void Initialize(SaveManager saveManager, SaveFileInfo fileInfo, string data = null)
    {
        // The base call runs first, so the caches are built from the lists as they stand after it.
        base.Initialize(saveManager, fileInfo, data);

        // Generate Cache
        _refineryTiersDataCache = new Dictionary<RefineryType, RefineryTiersSaveData>();
        // Each RefineryType may appear at most once in the list, because Dictionary.Add throws on
        // a repeated key.
        for (int i = RefineryTiersData.Count - 1; i >= 0 ; i--)
        {
            var fileData = RefineryTiersData[i];
            _refineryTiersDataCache.Add(fileData.RefineryType, fileData);
        }

        _refineryUpgradesDataCache = new Dictionary<RefineryType, RefineryUpgrade>();
        for (int i = RefineryUpgrades.Count - 1; i >= 0; i--)
        {
            var fileData = RefineryUpgrades[i];
            _refineryUpgradesDataCache.Add(fileData.Type, fileData);
        }
    }

    /// <summary>
    /// Example: with current 3 and unlocked 3, SetLevel(5) gives previous 3, current 5 and unlocked
    /// 5. Passing the current index returns early, so PreviousLevel is kept and nothing is saved.
    /// </summary>
    public void SetLevel(int levelIndex)
    {
        if (CurrentLevel == levelIndex) return;

        PreviousLevel = CurrentLevel;
        CurrentLevel = levelIndex;
        if (UnlockedLevel < CurrentLevel) UnlockedLevel = CurrentLevel;

        Save();
    }

    /// <summary>
    /// Only raises UnlockedLevel; a lower or equal index is ignored without saving.
    /// </summary>
    public void SetUnlockedLevel(int levelIndex)
    {
        if (UnlockedLevel >= levelIndex) return;
        UnlockedLevel = levelIndex;
        Save();
    }

    /// <summary>
    /// A missing type gets a record at tier 0 in both list and cache, which keeps the two in step.
    /// Because creation saves, the callers below can save twice in one call.
    /// </summary>
    public RefineryTiersSaveData GetRefineryTierSaveData(RefineryType type)
    {
        if (_refineryTiersDataCache.ContainsKey(type))
        {
            return _refineryTiersDataCache[type];
        }

        var saveData = new RefineryTiersSaveData(type);
        RefineryTiersData.Add(saveData);
        _refineryTiersDataCache.Add(type, saveData);

        Save();

        return saveData;
    }

    /// <summary>
    /// No range check: any tier value is stored as given.
    /// </summary>
    public void SetRefineryTier(RefineryType refineryType, int tier)
    {
        GetRefineryTierSaveData(refineryType).TierCurrent = tier;
        Save();
    }

    public void IncreaseRefineryTier(RefineryType refineryType)
    {
        GetRefineryTierSaveData(refineryType).TierCurrent++;
        Save();
    }

    /// <summary>
    /// Does not save; the emptied list is written only by the next Save.
    /// </summary>
    public void ClearRefineryTiers()
    {
        RefineryTiersData.Clear();
        _refineryTiersDataCache.Clear();
    }

    public RefineryUpgrade GetRefineryUpgrade(RefineryType type)
    {
        if (_refineryUpgradesDataCache.ContainsKey(type))
        {
            return _refineryUpgradesDataCache[type];
        }

        var saveData = new RefineryUpgrade() { Type = type };
        RefineryUpgrades.Add(saveData);
        _refineryUpgradesDataCache.Add(type, saveData);

        Save();

        return saveData;
    }

    public void RaiseRefineryUpgradeProgress(RefineryType refineryType)
    {
        // Progress is read into a local first, so a missing record is created before it is
        // incremented.
        var progress = GetRefineryUpgrade(refineryType).Progress;
        progress++;
        // Example with MAX_PROGRESS 6: progress 5 becomes 6, which wraps it to 0 and adds one
        // Tier; progress 2 simply becomes 3.
        if (progress >= RefineryUpgrade.MAX_PROGRESS)
        {
            GetRefineryUpgrade(refineryType).Progress = 0;
            GetRefineryUpgrade(refineryType).Tier++;
        }
        else
        {
            GetRefineryUpgrade(refineryType).Progress = progress;
        }

        Save();
    }

    public void RaiseRefineryTierUpgradeLevel(RefineryType refineryType)
    {
        GetRefineryUpgrade(refineryType).TierUpgradeLevel++;
        Save();
    }

    /// <summary>
    /// Does not save, like ClearRefineryTiers.
    /// </summary>
    public void ClearRefineryUpgrades()
    {
        RefineryUpgrades.Clear();
        _refineryUpgradesDataCache.Clear();
    }

    [Serializable] public class RefineryTiersSaveData
    {
        [SerializeField] private RefineryType r;
        [SerializeField] private int t;

        public RefineryType RefineryType { get => r; set => r = value; }
        public int TierCurrent { get => t; set => t = value; }

        public RefineryTiersSaveData(RefineryType refineryType, int tierCurrent = 0)
        {
            RefineryType = refineryType;
            TierCurrent = tierCurrent;
        }
    }

    [Serializable] public class RefineryUpgrade
    {
        /// <summary>
        /// Progress steps per Tier; RaiseRefineryUpgradeProgress wraps to 0 when it reaches this.
        /// </summary>
        public const int MAX_PROGRESS = 6;
        [SerializeField] private RefineryType t;
        [SerializeField] private int p;
        [SerializeField] private int ti;
        [SerializeField] private int tl;

        public RefineryType Type { get => t; set => t = value; }
        public int Progress { get => p; set => p = value; }
        public int Tier { get => ti; set => ti = value; }
        public int TierUpgradeLevel { get => tl; set => tl = value; }

        /// <summary>
        /// Total steps across tiers. Example: Tier 2, Progress 3 gives 6 * 2 + 3 = 15.
        /// </summary>
        public int GetProgressLevel()
        {
            return MAX_PROGRESS * Tier + Progress;
        }
    }

    /// <summary>
    /// Serialized record of a level index with a position and rotation, plus an Active flag;
    /// GameSave stores it as ReturnPointValue and does not read it.
    /// </summary>
    [Serializable]
    public class ReturnPoint
    {
        [SerializeField] private bool a;
        [SerializeField] private int l;
        [SerializeField] private Vector3 p;
        [SerializeField] private Quaternion r;

        public bool Active { get => a; set => a = value; }
        public int LevelIndex { get => l; set => l = value; }
        public Vector3 Position { get => p; set => p = value; }
        public Quaternion Rotation { get => r; set => r = value; }
    }
}
