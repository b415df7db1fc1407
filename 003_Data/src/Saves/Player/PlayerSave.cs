/*
 * Stores each player's level, experience, booster ids, level-tagged upgrade booster ids and effect
 * times in a serialized list of PlayerSaveData. It also keeps in-memory lookups keyed by player
 * index. Initialize rebuilds these lookups from the list, resolving stored ids through the player
 * level progression asset and skipping booster ids that resolve to null. Each public change gets
 * or creates the player entry through GetPlayer, updates both the stored ids and the in-memory
 * records, then calls Save. Effect times are also copied from live effects when the
 * start-game-save event fires.
 */
using Data;
using Data.Repositories.BoosterRepository.Boosters;
using System.Collections.Generic;
using System.Linq;
using Managers;
using UnityEngine;

namespace Saves.Player
{
    [System.Serializable]
    public class PlayerSave : SaveBase
    {
        #region Fields

        /// <summary>
        /// This list is the persisted form. The capacity of 4 only sizes the initial list and does
        /// not limit the number of players.
        /// </summary>
        [SerializeField]
        private List<PlayerSaveData> p = new List<PlayerSaveData>(4);

        /// <summary>
        /// Index lookup over the same PlayerSaveData objects held in p. It is filled by Initialize
        /// and by GetPlayer.
        /// </summary>
        private readonly Dictionary<int, PlayerSaveData> _players = new Dictionary<int, PlayerSaveData>();

        /// <summary>
        /// Resolved booster records per player, rebuilt from stored ids and kept only in memory.
        /// </summary>
        private Dictionary<int, List<BoosterRecord>> _playerBoosters = new Dictionary<int, List<BoosterRecord>>();
        private Dictionary<int, List<PlayerLevelUpgradeBooster>> _playerUpgradeBoosters = new Dictionary<int, List<PlayerLevelUpgradeBooster>>();

        #endregion

        #region Properties

        public static string Version => "1.0.0";

        /// <summary>
        /// The path includes the save slot index, so each slot gets its own folder under the remote
        /// directory.
        /// </summary>
        public static string FileDirectory => $"{SaveManager.I.RemoteDirectory}/{SaveManager.I.Settings.SaveSlotIndex}";

        public static string FileName => $"PlayerSaveData";

        public List<PlayerSaveData> Players
        {
            get { return p; }
            set { p = value; }
        }

        #endregion


        #region Constructors

        public PlayerSave()
        {
        }

        public PlayerSave(bool instance) : base(instance)
        {
        }

        public PlayerSave(PlayerSave save) : base(save)
        {
            // Assigns the other save's list reference, so both saves share one Players list.
            Players = save.Players;
        }

        #endregion

        #region SaveBase

        public override void CheckBackwardsCompatibility(string data = null)
        {
        }

        /// <summary>
        /// Each PlayerIndex must be unique in Players, because _players.Add throws on a repeated
        /// key. The lookups are cleared first, so a second call rebuilds them from the list.
        /// </summary>
        public override void Initialize(SaveManager sManager, SaveFileInfo fileInfo, string data = null)
        {
            base.Initialize(sManager, fileInfo, data);
            _players.Clear();
            _playerBoosters.Clear();
            _playerUpgradeBoosters.Clear();

            var levelProgression = AssetManager.I.Assets.PlayerLevelProgression;
            foreach (var player in Players)
            {
                SetBoosterRecords(player, levelProgression);
                SetUpgradeBoosterRecords(player, levelProgression);
                _players.Add(player.PlayerIndex, player);
            }

            // From then on, each OnStartGameSave event copies live effect times into the save and
            // writes it.
            EventManager.Events.OnStartGameSave.AddListener(UpdateEffectLifetimes);
        }

        #endregion

        #region Players

        /// <summary>
        /// Never returns null. For example, GetPlayer(2) with no entry creates PlayerSaveData(2)
        /// and adds it to both the lookup and the serialized list, so the next Save includes it.
        /// </summary>
        public PlayerSaveData GetPlayer(int index)
        {
            if (_players.TryGetValue(index, out PlayerSaveData player)) return player;

            player = new PlayerSaveData(index);
            _players.Add(index, player);
            Players.Add(player);
            return player;
        }

        /// <summary>
        /// Returns the stored list when there is one. The empty fallback list is not stored, so
        /// adding to it changes nothing.
        /// </summary>
        public List<BoosterRecord> GetBoosters(int playerIndex)
        {
            return _playerBoosters.TryGetValue(playerIndex, out List<BoosterRecord> boosters)
                ? boosters
                : new List<BoosterRecord>();
        }

        /// <summary>
        /// The id list accepts duplicates. The id and the resolved record are added together, and
        /// the file is saved at once.
        /// </summary>
        public void AddBooster(int playerIndex, BoosterRecord booster)
        {
            var playerSave = GetPlayer(playerIndex);
            playerSave.Boosters.Add(booster.Id);
            AddBoosterRecord(playerSave.PlayerIndex, booster);
            Save();
        }
        
        /// <summary>
        /// List.Remove drops only the first matching id, and the record is removed by BoosterRecord
        /// equality.
        /// </summary>
        public void RemoveBooster(int playerIndex, BoosterRecord booster)
        {
            var playerSave = GetPlayer(playerIndex);
            playerSave.Boosters.Remove(booster.Id);
            RemoveBoosterRecord(playerSave.PlayerIndex, booster);
            Save();
        }

        public List<PlayerLevelUpgradeBooster> GetUpgradeBoosters(int playerIndex)
        {
            return _playerUpgradeBoosters.TryGetValue(playerIndex, out List<PlayerLevelUpgradeBooster> boosters)
                ? boosters
                : new List<PlayerLevelUpgradeBooster>();
        }

        /// <summary>
        /// Each booster is stored as a (level, id) pair and recorded in memory. The save is written
        /// once, after the whole list is processed.
        /// </summary>
        public void  AddUpgradeBoosters(int playerIndex, int level, List<BoosterRecord> boosters)
        {
            var playerSave = GetPlayer(playerIndex);
            boosters.ForEach(booster =>
            {
                playerSave.UpgradeBoosters.Add(new PlayerUpgradeBoosterSaveData(level, booster.Id));
                AddUpgradeBoosterRecord(playerIndex, level, booster);
            });
            Save();
        }

        /// <summary>
        /// Drops every saved and in-memory upgrade booster tagged with this level, then saves.
        /// </summary>
        public void RemoveUpgradeBoosters(int playerIndex, int level)
        {
            var upgradeBooster = GetPlayer(playerIndex);
            upgradeBooster.UpgradeBoosters.RemoveAll(upgradeBooster => upgradeBooster.Level == level);
            RemoveUpgradeBoosterRecord(playerIndex, level);
            Save();
        }

        /// <summary>
        /// Overwrites the value without a range check and saves on every call.
        /// </summary>
        public void SetLevel(int playerIndex, int value)
        {
            var player = GetPlayer(playerIndex);
            player.Level = value;
            Save();
        }

        public void SetExperience(int playerIndex, int value)
        {
            var player = GetPlayer(playerIndex);
            player.Experience = value;
            Save();
        }

        #endregion

        #region Boosters

        /// <summary>
        /// The Select and Where are lazy and run inside the foreach. Ids that resolve to null are
        /// skipped, and the order of the rest is kept.
        /// </summary>
        private void SetBoosterRecords(PlayerSaveData player, PlayerLevelProgression levelProgression)
        {
            var boosters = player.Boosters
                .Select(levelProgression.GetBooster)
                .Where(boosterRecord => boosterRecord != null);

            foreach (var booster in boosters)
            {
                AddBoosterRecord(player.PlayerIndex, booster);
            }
        }

        /// <summary>
        /// Each saved (level, id) pair is resolved to a booster. A pair whose id does not resolve
        /// becomes default instead of a new upgrade booster.
        /// </summary>
        private void SetUpgradeBoosterRecords(PlayerSaveData player, PlayerLevelProgression levelProgression)
        {
            var levelBoosters = player.UpgradeBoosters.Select(upgradeBooster =>
                {
                    var booster = levelProgression.GetBooster(upgradeBooster.Id);
                    return booster == null ? default : new PlayerLevelUpgradeBooster(upgradeBooster.Level, booster);
                })
                .Where(levelBooster => !levelBooster.Equals(null));

            var playerIndex = player.PlayerIndex;
            foreach (var levelBooster in levelBoosters)
            {
                if (_playerUpgradeBoosters.TryGetValue(playerIndex, out List<PlayerLevelUpgradeBooster> boosters))
                {
                    boosters.Add(levelBooster);
                }
                else
                {
                    _playerUpgradeBoosters.Add(playerIndex, new List<PlayerLevelUpgradeBooster>() {levelBooster});
                }
            }
        }

        private void AddBoosterRecord(int playerIndex, BoosterRecord booster)
        {
            if (_playerBoosters.TryGetValue(playerIndex, out List<BoosterRecord> boosters))
            {
                boosters.Add(booster);
            }
            else
            {
                _playerBoosters.Add(playerIndex, new List<BoosterRecord>() {booster});
            }
        }
        
        /// <summary>
        /// The player's key is removed when the list empties, so GetBoosters then returns a fresh
        /// empty list.
        /// </summary>
        private void RemoveBoosterRecord(int playerIndex, BoosterRecord booster)
        {
            if (!_playerBoosters.TryGetValue(playerIndex, out List<BoosterRecord> boosters)) return;
            
            boosters.Remove(booster);
            if (boosters.Count == 0)
                _playerBoosters.Remove(playerIndex);
        }

        private void AddUpgradeBoosterRecord(int playerIndex, int level, BoosterRecord booster)
        {
            var upgradeBooster = new PlayerLevelUpgradeBooster(level, booster);
            if (_playerUpgradeBoosters.TryGetValue(playerIndex, out List<PlayerLevelUpgradeBooster> boosters))
            {
                boosters.Add(upgradeBooster);
            }
            else
            {
                _playerUpgradeBoosters.Add(playerIndex, new List<PlayerLevelUpgradeBooster>() {upgradeBooster});
            }
        }

        /// <summary>
        /// Removes every entry at the level, but keeps the player's list even when it becomes
        /// empty.
        /// </summary>
        private void RemoveUpgradeBoosterRecord(int playerIndex, int level)
        {
            if (!_playerUpgradeBoosters.TryGetValue(playerIndex, out List<PlayerLevelUpgradeBooster> boosters)) return;
            
            boosters.RemoveAll(booster => booster.Level == level);
        }

        #endregion


        #region Effect

        /// <summary>
        /// An effect that is already saved has its time updated only when its remaining lifetime is
        /// above 0. A new effect is stored with its full Lifetime. For example, a saved effect with
        /// 0 left keeps its old stored time.
        /// </summary>
        public void AddEffect(int playerIndex, Data.Repositories.EffectRepository.Effects.Entities.EffectEntity effect)
        {
            var effectSaveData = GetPlayer(playerIndex);

            if (effectSaveData.HasEffect(effect.Id))
            {
                if (effect.CurentLifeTime > 0)
                {
                    effectSaveData.UpdateEffectTime(effect.Id, effect.CurentLifeTime);
                }
            }
            else
            {
                effectSaveData.Effects.Add(new PlayerEffectSaveData(effect.Id, effect.Lifetime));
            }

            Save();
        }
        
        public void RemoveEffect(int playerIndex, Data.Repositories.EffectRepository.Effects.Entities.EffectEntity effect)
        {
            var effectSaveData = GetPlayer(playerIndex);
            effectSaveData.RemoveEffect(effect.Id);
            Save();
        }
        
        /// <summary>
        /// Position i in Players is looked up as input user i, so this relies on the list order
        /// matching user indices, not PlayerIndex. Saved effects with no live match, or with none
        /// left, keep their stored time. Save runs even when no user is found.
        /// </summary>
        public void UpdateEffectLifetimes()
        {
            for (int i = 0; i < Players.Count; i++)
            {
                if (InputManagement.InputManager.I.TryGetUser(i, out var user))
                {
                    var player = user.Player;
                    foreach (var effectSaveData in Players[i].Effects)
                    {
                        var effect = player.Effects.Values.FirstOrDefault(effect => effect.Id == effectSaveData.Id);
                        // The property pattern is false for null, so a missing live effect leaves
                        // the saved time unchanged.
                        if (effect is {CurentLifeTime: > 0})
                        {
                            effectSaveData.Time = effect.CurentLifeTime;
                        }
                    }
                }
            }

            Save();
        }

        #endregion
    }

    /// <summary>
    /// The serialized fields use short names, and the properties expose them under readable names.
    /// </summary>
    [System.Serializable]
    public class PlayerSaveData
    {
        [SerializeField]
        private int pi;

        [SerializeField]
        private int l;

        [SerializeField]
        private int xp;

        [SerializeField]
        private List<string> b = new List<string>();

        [SerializeField] 
        private List<PlayerUpgradeBoosterSaveData> ub = new List<PlayerUpgradeBoosterSaveData>();

        [SerializeField] 
        private List<PlayerEffectSaveData> ef = new List<PlayerEffectSaveData>();
        
        public int PlayerIndex
        {
            get { return pi; }
            set { pi = value; }
        }

        public int Level
        {
            get { return l; }
            set { l = value; }
        }

        public int Experience
        {
            get { return xp; }
            set { xp = value; }
        }

        public List<string> Boosters
        {
            get { return b; }
            set { b = value; }
        }

        public List<PlayerUpgradeBoosterSaveData> UpgradeBoosters
        {
            get { return ub; }
            set { ub = value; }
        }
        
        public List<PlayerEffectSaveData> Effects
        {
            get { return ef; }
            set { ef = value; }
        }

        /// <summary>
        /// Only the index is set. Level and experience start at 0, and all lists start empty.
        /// </summary>
        public PlayerSaveData(int playerIndex)
        {
            pi = playerIndex;
        }

        #region Effects

        /// <summary>
        /// Removes only the first entry with a matching id. Nothing happens when there is no match.
        /// </summary>
        public void RemoveEffect(string id)
        {
            for (int i = 0; i < ef.Count; i++)
            {
                if (ef[i].Id == id) 
                {
                    ef.RemoveAt(i);
                    return;
                }
            }
        }
        
        public bool HasEffect(string id)
        {
            for (int i = 0; i < ef.Count; i++)
            {
                if (ef[i].Id == id)
                {
                    return true;
                }
            }
                
            return false;
        }
        
        /// <summary>
        /// Updates the first entry with a matching id, and does nothing when none matches.
        /// </summary>
        public void UpdateEffectTime(string id, float time)
        {
            for (int i = 0; i < ef.Count; i++)
            {
                if (ef[i].Id == id)
                {
                    ef[i].Time = time;
                    return;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Pairs the player level at which a booster was granted with that booster's id.
    /// </summary>
    [System.Serializable]
    public class PlayerUpgradeBoosterSaveData
    {
        [SerializeField] 
        private int l;

        [SerializeField] 
        private string i;

        public int Level
        {
            get { return l; }
            set { l = value; }
        }

        public string Id
        {
            get { return i; }
            set { i = value; }
        }

        public PlayerUpgradeBoosterSaveData(int playerLevel, string id)
        {
            l = playerLevel;
            i = id;
        }
    }
}
