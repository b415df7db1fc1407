/*
 * Keeps a player's boosters: the records in Values, mirrored to the save, and the applied booster
 * entities grouped by id. Each level-up generates a set of upgrade choices stored under that
 * level. Picking one through AddUpgradeBooster adds it and discards the lowest-level set, so sets
 * are offered in level order. On death the player loses every pending set or, when none is
 * pending, one random booster; effect boosters are then applied again. Initialize restores saved
 * boosters and sets before subscribing to level-ups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.Repositories.BoosterRepository.Boosters;
using Data.Repositories.BoosterRepository.Entities;
using Saves.Player;
using UnityEngine;

namespace Pawns.Player
{
    public class PlayerBoosters : PawnComponent
    {
        /// <summary>
        /// Records of owned boosters; nothing stops the same id appearing more than once.
        /// </summary>
        [field: SerializeField] public List<BoosterRecord> Values { get; private set; } = new();
        
        /// <summary>
        /// Applied entities per booster id, kept as a list because the same id can be added several
        /// times; removal takes the first entity.
        /// </summary>
        private readonly Dictionary<string, List<BoosterEntity>> _boosterEntities = new();
        /// <summary>
        /// Pending upgrade choices keyed by the level that generated them.
        /// </summary>
        private readonly Dictionary<int, List<BoosterRecord>> _upgradeBoosters = new();
        
        public bool HasBoosters => Values.Count != 0;
        public bool HasUpgradeBoosters => _upgradeBoosters.Count != 0;

        /// <summary>
        /// Returns 0 when nothing is pending, which RemoveUpgradeBoosters reads as empty.
        /// </summary>
        private int LowestLevelUpgradeBoostersKey => !HasUpgradeBoosters ? 0 : _upgradeBoosters.Keys.Min();
        private int PlayerIndex => _player.Index;
        
        private global::Player _player;
        private PlayerSave _playerSave;
        private PlayerLevelProgression _levelProgression;

        public event Action<BoosterRecord> OnBoosterAdded;
        public event Action<BoosterRecord> OnBoosterRemoved;
        public event Action OnBoosterUpgradesGenerated;
        public event Action OnBoosterUpgradesRemoved;
        public event Action OnBoosterCardSelected;

        /// <summary>
        /// Unsubscribes the level-up handler added in Initialize.
        /// </summary>
        private void OnDestroy() =>
            _player.Attributes.OnLevelUp -= PlayerLeveledUp;

        public override void Initialize(Pawn pawn)
        {
            base.Initialize(pawn);

            _player = pawn as global::Player;
            _playerSave = SaveManager.I.Player;
            _levelProgression = AssetManager.I.Assets.PlayerLevelProgression;
            
            SetSavedBoosters();
            SetSavedUpgradeBoosters();

            _player.Attributes.OnLevelUp += PlayerLeveledUp;
        }
        
        public override void OnDeath()
        {
            RemoveBoostersAfterDeath();
            ReapplyEffectBoosters();
        }

        public void Add(BoosterRecord booster)
        {
            if (booster == null)
                return;
            
            // The entity is fetched by id and applied through the private Add overload; the
            // record, save and events below are updated right after the request, independent of
            // when the callback runs.
            AssetManager.I.Assets.BoosterRepository.Get(booster.Id, Add);
            
            Values.Add(booster);
            _playerSave.AddBooster(PlayerIndex, booster);
            OnBoosterAdded?.Invoke(booster);
            EventManager.Events.OnBoosterAdded?.Invoke();
        }

        public void AddUpgradeBooster(BoosterRecord booster)
        {
            Add(booster);
            // Discards the lowest-level pending set, which is the one GetUpgradeBoosters returns.
            RemoveUpgradeBoosters();
            OnBoosterCardSelected?.Invoke();
        }

        public void Remove(BoosterRecord booster)
        {
            if (booster == null)
                return;

            string boosterId = booster.Id;
            BoosterEntity boosterEntity = GetBoosterEntity(boosterId);
            
            // A record with no applied entity is left in Values and the save.
            if (boosterEntity == null)
                return;
            
            boosterEntity.Remove(_player);
            // The entity is unapplied first; then the record and its save entry are removed.
            RemoveBoosterEntity(boosterId, boosterEntity);

            Values.Remove(booster);
            _playerSave.RemoveBooster(PlayerIndex, booster);
            OnBoosterRemoved?.Invoke(booster);
            EventManager.Events.OnBoosterRemoved?.Invoke();
        }

        public List<BoosterRecord> GetUpgradeBoosters()
        {
            // Always returns the lowest level's set: with sets for levels 3 and 5 pending it
            // returns level 3, and after a pick level 5 comes next. Returns an empty list when
            // nothing is pending.
            return !_upgradeBoosters.TryGetValue(LowestLevelUpgradeBoostersKey, out List<BoosterRecord> upgradeBoosters) 
                ? new List<BoosterRecord>() 
                : upgradeBoosters;
        }

        private void Add(BoosterEntity booster)
        {
            // FirstApply runs only for newly added boosters; restored ones in SetSavedBoosters get
            // only Apply.
            booster.FirstApply(_player);
            booster.Apply(_player);
            AddBoosterEntity(booster.Id, booster);
        }

        private BoosterEntity GetBoosterEntity(string boosterId) =>
            !_boosterEntities.TryGetValue(boosterId, out List<BoosterEntity> entities) ? null : entities.FirstOrDefault();

        private void AddBoosterEntity(string boosterId, BoosterEntity boosterEntity)
        {
            if (_boosterEntities.TryGetValue(boosterId, out List<BoosterEntity> entities))
                entities.Add(boosterEntity);
            else
                _boosterEntities.Add(boosterId, new List<BoosterEntity>{boosterEntity});
        }

        private void RemoveBoosterEntity(string boosterId, BoosterEntity boosterEntity)
        {
            if (!_boosterEntities.TryGetValue(boosterId, out List<BoosterEntity> entities))
                return;
            
            entities.Remove(boosterEntity);

            // Empty lists are dropped so ids without entities are not kept.
            if (entities.Count == 0)
                _boosterEntities.Remove(boosterId);
        }
        
        private void SetSavedBoosters()
        {
            List<BoosterRecord> savedBoosters = _playerSave.GetBoosters(PlayerIndex);
            
            foreach (BoosterRecord booster in savedBoosters)
            {
                string boosterId = booster.Id;
                
                AssetManager.I.Assets.BoosterRepository.Get(boosterId, boosterEntity =>
                {
                    boosterEntity.Apply(_player);
                    AddBoosterEntity(boosterId, boosterEntity);
                });
                
                Values.Add(booster);
                OnBoosterAdded?.Invoke(booster);
                EventManager.Events.OnBoosterAdded?.Invoke();
            }
        }

        private void SetSavedUpgradeBoosters()
        {
            List<PlayerLevelUpgradeBooster> upgradeBoosters = _playerSave.GetUpgradeBoosters(PlayerIndex);

            foreach (PlayerLevelUpgradeBooster upgradeBooster in upgradeBoosters)
            {
                // Saved choices are regrouped under their level, rebuilding _upgradeBoosters.
                if (_upgradeBoosters.TryGetValue(upgradeBooster.Level, out List<BoosterRecord> boosters))
                    boosters.Add(upgradeBooster.Booster);
                else
                    _upgradeBoosters.Add(upgradeBooster.Level, new List<BoosterRecord>{upgradeBooster.Booster});
            }
        }
        
        private void RemoveBoostersAfterDeath()
        {
            // Captured before clearing, since clearing makes HasUpgradeBoosters false.
            bool hadUpgradeBoosters = HasUpgradeBoosters;
            RemoveAllUpgradeBoosters();

            if (hadUpgradeBoosters)
                return;
            
            RemoveRandomBooster();
        }

        private void RemoveAllUpgradeBoosters()
        {
            // Runs once per pending level, and each call removes the current lowest.
            for (int i = _upgradeBoosters.Count - 1; i >= 0; i--)
                RemoveUpgradeBoosters();
        }

        private void RemoveRandomBooster()
        {
            if (!HasBoosters)
                return;

            // Integer Range excludes the upper bound, so the index falls in 0 to Count-1.
            int randomBooster = UnityEngine.Random.Range(0, Values.Count);
            
            Remove(Values[randomBooster]);
            SoundManager.I.LevelDown();
        }

        private void GenerateUpgradeBoosters(int level)
        {
            List<BoosterRecord> levelBoosters = _levelProgression.GetRandomLevelBoosters(_boosterEntities, level);
            
            // Dictionary.Add throws if a set for this level is already pending.
            _upgradeBoosters.Add(level, levelBoosters);
            _playerSave.AddUpgradeBoosters(PlayerIndex, level, levelBoosters);
            OnBoosterUpgradesGenerated?.Invoke();
        }

        private void RemoveUpgradeBoosters()
        {
            if (LowestLevelUpgradeBoostersKey == 0)
                return;
            
            _playerSave.RemoveUpgradeBoosters(PlayerIndex, LowestLevelUpgradeBoostersKey);
            _upgradeBoosters.Remove(LowestLevelUpgradeBoostersKey);
            OnBoosterUpgradesRemoved?.Invoke();
        }
        
        private void ReapplyEffectBoosters()
        {
            // After death only effect boosters are applied again; other entities are not
            // reapplied.
            foreach (BoosterEntity booster in _boosterEntities.Values.SelectMany(entities => entities))
            {
                if (booster is EffectBoosterEntity)
                    booster.Apply(_player);
            }
        }

        private void PlayerLeveledUp() => 
            GenerateUpgradeBoosters(_player.Attributes.Level);
    }
}
