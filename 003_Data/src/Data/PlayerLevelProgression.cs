using System.Collections.Generic;
using System.Linq;
using Data.Repositories.BoosterRepository.Boosters;
using Data.Repositories.BoosterRepository.Entities;
using UnityEngine;

namespace Data
{
    /// <summary>
    /// Player levelling rules: the highest level and the boosters offered when a level is reached.
    /// The experience needed per level comes from CurveData.PlayerLevelProgression.
    /// </summary>
    [CreateAssetMenu(fileName = "PlayerLevelProgression", menuName = "Data/Player Level Progression", order = 120)]
    public class PlayerLevelProgression : ScriptableObject
    {
        [SerializeField] private int maxLevel = 30;
        [Tooltip("How many boosters a level-up offers to choose from")]
        [SerializeField] private int boostersPerLevel = 3;
        [Tooltip("Boosters offered per level; a level without an entry offers the pool of the nearest lower level")]
        [SerializeField] private PlayerLevelBoostersRecord levelBoosters;

        /// <summary>
        /// Every booster any level can offer, by Id; filled by Initialize.
        /// </summary>
        private readonly Dictionary<string, BoosterRecord> _boosters = new Dictionary<string, BoosterRecord>();

        /// <summary>
        /// Levels that have a booster pool, ascending; filled by Initialize.
        /// </summary>
        private readonly List<int> _poolLevels = new List<int>();

        public int MaxLevel => maxLevel;

        /// <summary>
        /// Builds the lookups from the level booster table. Safe to call again: the lookups are
        /// rebuilt, and for a repeated Id the first record met (lowest level) is kept.
        /// </summary>
        public void Initialize()
        {
            _boosters.Clear();
            _poolLevels.Clear();

            if (levelBoosters == null || levelBoosters.Boosters == null)
                return;

            foreach (KeyValuePair<int, List<BoosterRecord>> pool in levelBoosters.Boosters.OrderBy(pair => pair.Key))
            {
                _poolLevels.Add(pool.Key);

                if (pool.Value == null)
                    continue;

                foreach (BoosterRecord booster in pool.Value)
                {
                    if (booster != null && !_boosters.ContainsKey(booster.Id))
                        _boosters.Add(booster.Id, booster);
                }
            }
        }

        /// <summary>
        /// The booster with this Id, or null when no level offers it (for example an id left in an
        /// old save).
        /// </summary>
        public BoosterRecord GetBooster(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            return _boosters.TryGetValue(id, out BoosterRecord booster) ? booster : null;
        }

        /// <summary>
        /// Picks the boosters offered for reaching a level: up to boostersPerLevel different boosters
        /// from the level's pool, leaving out those the player already holds MaxDuplicates times
        /// (a MaxDuplicates of 0 or less means no limit) and those with no drop chance. Each pick is
        /// random, weighted by DropChance, so a booster at 50 comes up half as often as one at 100.
        /// Returns fewer boosters, or none, when the pool runs out.
        /// </summary>
        public List<BoosterRecord> GetRandomLevelBoosters(IReadOnlyDictionary<string, List<BoosterEntity>> ownedBoosters, int level)
        {
            var candidates = new List<BoosterRecord>();
            foreach (BoosterRecord booster in GetLevelPool(level))
            {
                if (booster == null || booster.DropChance <= 0f || candidates.Any(candidate => candidate.Id == booster.Id))
                    continue;

                int owned = ownedBoosters != null && ownedBoosters.TryGetValue(booster.Id, out List<BoosterEntity> entities) && entities != null
                    ? entities.Count
                    : 0;
                if (booster.MaxDuplicates > 0 && owned >= booster.MaxDuplicates)
                    continue;

                candidates.Add(booster);
            }

            var offered = new List<BoosterRecord>();
            while (offered.Count < boostersPerLevel && candidates.Count > 0)
            {
                float totalChance = candidates.Sum(candidate => candidate.DropChance);
                float roll = Random.value * totalChance;

                int picked = candidates.Count - 1;
                for (int i = 0; i < candidates.Count; i++)
                {
                    roll -= candidates[i].DropChance;
                    if (roll < 0f)
                    {
                        picked = i;
                        break;
                    }
                }

                offered.Add(candidates[picked]);
                candidates.RemoveAt(picked);
            }

            return offered;
        }

        /// <summary>
        /// The pool of the highest level with a pool that is not above the given level, e.g. pools
        /// at 1 and 5 give level 3 the level 1 pool and level 9 the level 5 pool. Empty below the
        /// first pool.
        /// </summary>
        private IEnumerable<BoosterRecord> GetLevelPool(int level)
        {
            for (int i = _poolLevels.Count - 1; i >= 0; i--)
            {
                if (_poolLevels[i] > level)
                    continue;

                return levelBoosters.Boosters[_poolLevels[i]] ?? Enumerable.Empty<BoosterRecord>();
            }

            return Enumerable.Empty<BoosterRecord>();
        }
    }
}
