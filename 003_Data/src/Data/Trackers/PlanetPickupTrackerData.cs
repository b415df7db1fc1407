/*
 * Links a planet's level to groups of pickup indexes per resource and builds a
 * PickupTrackStatusCollection by counting completed pickups in that level's save. If the planet is
 * the current level, the in-memory save is used. Otherwise the save file is loaded through
 * SaveManager. PickupTrackStatus holds one group's completed and total counts, and
 * PickupTrackStatusCollection sums them into a 0–1 progress value and a rounded percentage.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Data.Trackers
{
    [CreateAssetMenu(fileName = "New Pickup Tracker Data", menuName = "Data/Trackers/Pickup")]
    public class PlanetPickupTrackerData : ScriptableObject
    {
        [SerializeField] private                 string           nameKey;
        [SerializeField] private                 LevelPlanetData  planetData;
        [SerializeField] private PickupTrackType[] pickupTrackTypes;
        public                   string NameKey     => nameKey;
        public                   LevelPlanetData PlanetData => planetData;

        /// <summary>
        /// Requires a loaded current level, since it reads LevelManager.I.CurrentLevel without a
        /// null check.
        /// </summary>
        public bool IsTargetPlanetSameAsCurrent() => planetData.LevelIndex == LevelManager.I.CurrentLevel.PlanetData.LevelIndex;

        /// <summary>
        /// Produces one status for each configured track type, in the order of the array.
        /// </summary>
        public PickupTrackStatusCollection CreatePickupTrackStatusCollection()
        {
            var currentPickupTrackStatusList = new System.Collections.Generic.List<PickupTrackStatus>();
            for (var index = 0; index < pickupTrackTypes.Length; index++)
            {
                PickupTrackType pickupTrackType = pickupTrackTypes[index];
                currentPickupTrackStatusList.Add(CreatePickupTrackStatus(pickupTrackType));
            }

            return new PickupTrackStatusCollection { Pickups = currentPickupTrackStatusList.ToArray() };
        }

        private PickupTrackStatus CreatePickupTrackStatus(PickupTrackType trackType)
        {
            LevelSave targetLevelSave = null;
            if (IsTargetPlanetSameAsCurrent())
            {
                targetLevelSave = SaveManager.I.CurrentLevel;
            }
            else
            {
                // The save file index is LevelIndex − 1, so a planet with LevelIndex 3 reads save
                // file 2.
                var targetLevelSaveFileInfo =
                    SaveManager.I.GetFileInfo(LevelSave.FileDirectory, LevelSave.FileName, planetData.LevelIndex - 1);

                SaveManager.I.LoadSaveFile(targetLevelSaveFileInfo, out targetLevelSave);
            }

            // With no save, the default status has total 0 and current 0, so Completed is true and
            // it adds nothing to the collection's sums.
            if (targetLevelSave == null)
            {
                return default;
            }

            var count = 0;
            // Only pickups marked completed in the level save are counted.
            for (var index = 0; index < trackType.PickupIndexes.Count; index++)
            {
                var pickupIndex = trackType.PickupIndexes[index];
                var saveData    = targetLevelSave.GetPickupSaveData(pickupIndex);
                if (saveData.Completed)
                {
                    count++;
                }
            }

            // The total is the number of listed indexes, so an index listed twice counts twice.
            return new PickupTrackStatus(trackType.Resource, trackType.PickupIndexes, count, trackType.PickupIndexes.Count);
        }
    }

    [System.Serializable]
    public class PickupTrackType
    {
        [SerializeField] private                    ResourceType resource;
        /// <summary>
        /// Indexes into the level save's pickup data.
        /// </summary>
        [SerializeField] private System.Collections.Generic.List<int> pickupIndexes = new();

        public ResourceType Resource => resource;

        public System.Collections.Generic.List<int> PickupIndexes => pickupIndexes;
    }

    /// <summary>
    /// Holds one resource group's progress. Its saveIndexes list is the track type's own list, not
    /// a copy.
    /// </summary>
    public readonly struct PickupTrackStatus
    {
        public PickupTrackStatus(ResourceType resource, System.Collections.Generic.List<int> saveIndexes, int currentAmount, int totalAmount)
        {
            Resource    = resource;
            SaveIndexes = saveIndexes;
            CurrentAmount = currentAmount;
            TotalAmount   = totalAmount;
        }
        public ResourceType Resource    { get; }
        public System.Collections.Generic.List<int> SaveIndexes { get; }
        public int            CurrentAmount { get; }
        public int            TotalAmount   { get; }

        /// <summary>
        /// An empty group, with total 0, counts as completed.
        /// </summary>
        public bool Completed => CurrentAmount >= TotalAmount;
    }

    public class PickupTrackStatusCollection
    {
        public PickupTrackStatus[] Pickups { get; set; }

        /// <summary>
        /// InverseLerp clamps to 0–1 and returns 0 when the total is 0. For example, 3 of 8 gives
        /// 0.375.
        /// </summary>
        public float GetProgressionPercentage()
        {
            var completedPickupAmount = GetCompletedPickupAmount();
            var totalPickupAmount     = GetTotalPickupAmount();
            return Mathf.InverseLerp(0f, totalPickupAmount, completedPickupAmount);
        }

        /// <summary>
        /// 0.375 becomes 37.5, which Mathf.RoundToInt rounds to the even value 38.
        /// </summary>
        public int GetProgressionPercentageRounded() => Mathf.RoundToInt(GetProgressionPercentage() * 100f);

        /// <summary>
        /// Requires Pickups to be set, because a null array throws here.
        /// </summary>
        public int GetTotalPickupAmount()
        {
            int sum = 0;
            for (int index = 0; index < Pickups.Length; index++)
            {
                sum += Pickups[index].TotalAmount;
            }

            return sum;
        }

        public int GetCompletedPickupAmount()
        {
            int sum = 0;
            for (int index = 0; index < Pickups.Length; index++)
            {
                sum += Pickups[index].CurrentAmount;
            }

            return sum;
        }
    }
}
