/*
 * Extends the pawn attributes for players with saved level and experience. Initialize loads the
 * level curve and maximum level, then restores level and experience from the save. Each change to
 * either value is written back to the save and raises events. Reaching the next level's experience
 * threshold levels the player up with effects, and death drops one level while carrying over the
 * fraction of progress. Experience changes are ignored while the player has upgrade boosters and
 * is alive.
 */
using System;
using Managers;
using Managers.Effect;
using Saves.Player;
using UnityEngine;

namespace Pawns.Attributes
{
    public class PlayerAttributes : PawnAttributes
    {
        /// <summary>
        /// Serialized so they show in the inspector; SetLevel and SetExperience keep them in step
        /// with the save.
        /// </summary>
        [SerializeField] private int level;
        [SerializeField] private int experience;

        private int _maxLevel;

        private AnimationCurve _levelProgressionCurve;

        private PlayerSave _playerSave;

        private global::Player _player;
        
        /// <summary>
        /// Experience thresholds read from the progression curve at the next and current level.
        /// Experience is counted as a running total, not per level.
        /// </summary>
        [field: SerializeField] public int ExperienceRequirementForNextLevel { get; private set; }
        [field: SerializeField] public int ExperienceRequirementForCurrentLevel { get; private set; }
        
        public int Level
        {
            get => level;
            private set => SetLevel(value);
        }
        
        public int Experience
        {
            get => experience;
            set => SetExperience(value);
        }

        public bool IsMaxLevel => Level == _maxLevel;

        public event Action OnLevelChanged;
        public event Action OnLevelUp;
        public event Action OnExperienceChanged;

        /// <summary>
        /// Equivalent to: no upgrade boosters, or the player is not alive.
        /// </summary>
        private bool CanGainExperience => !_player.Boosters.HasUpgradeBoosters || (_player.Boosters.HasUpgradeBoosters && !_player.State.Alive);

        /// <summary>
        /// InitializeExperience needs _playerSave and _player.Index, so it runs last.
        /// </summary>
        public override void Initialize(Pawn pawn)
        {
            base.Initialize(pawn);
            _playerSave = SaveManager.I.Player;
            _player = pawn as global::Player;
            _player.Boosters.OnBoosterCardSelected += StopLevelUpVFX;

            InitializeExperience();
        }

        /// <summary>
        /// Replaces the base death handling without calling it, so a player's attributes are not
        /// reset on death; only one level is lost.
        /// </summary>
        public override void OnDeath()
        {
            LoseOneLevel();
        }

        public void LoseOneLevel()
        {
            // At level 0 no level can be lost, so only the experience is zeroed, and only if
            // CanGainExperience allows it.
            if (Level == 0)
            {
                Experience = 0;
                return;
            }

            var experienceAfterDeath = GetExperienceAfterDeath();
            Level--;
            // Level is lowered first, so the new experience is capped by the lower level's next
            // threshold.
            Experience = experienceAfterDeath;
        }

        /// <summary>
        /// Gives the fraction of the way from the current threshold to the next. For example,
        /// thresholds 100 and 200 with 150 experience give 0.5.
        /// </summary>
        public float GetCurrentLevelProgress()
        {
            if (Level == _maxLevel)
            {
                return 1;
            }

            return (float)(Experience - ExperienceRequirementForCurrentLevel) / (ExperienceRequirementForNextLevel - ExperienceRequirementForCurrentLevel);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            _player.Boosters.OnBoosterCardSelected -= StopLevelUpVFX;
        }

        private void InitializeExperience()
        {
            _levelProgressionCurve = AssetManager.I.Curves.PlayerLevelProgression;
            _maxLevel = AssetManager.I.Assets.PlayerLevelProgression.MaxLevel;

            SetSavedExperience();
        }

        private void SetSavedExperience()
        {
            var playerSave = _playerSave.GetPlayer(_player.Index);
            
            Level = playerSave.Level;
            Experience = playerSave.Experience;
        }

        /// <summary>
        /// Must run before the level is lowered; it maps the old progress fraction onto the
        /// lower level's range.
        /// </summary>
        private int GetExperienceAfterDeath()
        {
            var experienceRequirementForPreviousLevel = GetExperienceForLevel(Level - 1);

            if (Level == _maxLevel)
            {
                // At max level the player lands at the start of the lower level, with no progress
                // carried over.
                return experienceRequirementForPreviousLevel;
            }

            var levelProgress = GetCurrentLevelProgress();

            // For example, a previous threshold of 50, a current threshold of 100 and progress of
            // 0.5 give 75.
            return (int)((ExperienceRequirementForCurrentLevel - experienceRequirementForPreviousLevel) * levelProgress + experienceRequirementForPreviousLevel);
        }

        /// <summary>
        /// Clamps to 0 through max and saves, then refreshes the thresholds before OnLevelChanged
        /// so listeners see matching values.
        /// </summary>
        private void SetLevel(int value)
        {
            level = Mathf.Clamp(value, 0, _maxLevel);
            _playerSave.SetLevel(_player.Index, level);
            
            SetExperienceRequirement();
            
            OnLevelChanged?.Invoke();
        }

        private void SetExperienceRequirement()
        {
            // At max level the next level clamps to max, so both thresholds are equal; this is why
            // GetCurrentLevelProgress returns 1 there instead of dividing.
            var nextLevel = Mathf.Clamp(Level + 1, 0, _maxLevel);
            var currentLevel = Mathf.Clamp(Level, 0, _maxLevel);

            ExperienceRequirementForNextLevel = GetExperienceForLevel(nextLevel);
            ExperienceRequirementForCurrentLevel = GetExperienceForLevel(currentLevel);
        }

        /// <summary>
        /// The curve is evaluated at the level number and floored, so a curve value of 149.7 gives
        /// 149.
        /// </summary>
        private int GetExperienceForLevel(float currentLevel)
        {
            return Mathf.FloorToInt(_levelProgressionCurve.Evaluate(currentLevel));
        }
        
        private void SetExperience(int value)
        {
            if (!CanGainExperience)
            {
                return;
            }
            
            // The cap uses the threshold from before any level-up, so excess experience is
            // discarded. For example, a next threshold of 100, then 200, and a value of 250 store
            // 100 and level up once.
            experience = Mathf.Min(value, ExperienceRequirementForNextLevel);
            _playerSave.SetExperience(_player.Index, experience);
            
            while (!IsMaxLevel && experience >= ExperienceRequirementForNextLevel)
            {
                Level++;
                SpawnLevelUpVFX();
                OnLevelUp?.Invoke();
            }
            
            OnExperienceChanged?.Invoke();
        }

        /// <summary>
        /// Reassigns the stored experience so the cap and level-up checks run again, then
        /// unsubscribes itself.
        /// </summary>
        private void UpdateExperience()
        {
            Experience = experience;
            _player.Boosters.OnBoosterUpgradesRemoved -= UpdateExperience;
        }

        /// <summary>
        /// Skipped without a skin or when the skin's level-up effects are disabled. The sound plays
        /// only together with the effect.
        /// </summary>
        public void SpawnLevelUpVFX()
        {
            if (_player.Skin == null)
            {
                return;
            }

            var levelUpEffects = _player.Skin.PawnParticles.LevelUpEffects;

            if (!levelUpEffects.Enabled)
            {
                return;
            }
            
            SoundManager.I.PlayerLevelUp();
            
            EffectManager.Play(levelUpEffects.Value);
        }

        /// <summary>
        /// Runs when a booster card is selected, with the same skin and enabled checks as
        /// SpawnLevelUpVFX.
        /// </summary>
        private void StopLevelUpVFX()
        {
            if (_player.Skin == null)
            {
                return;
            }

            var levelUpEffects = _player.Skin.PawnParticles.LevelUpEffects;

            if (!levelUpEffects.Enabled)
            {
                return;
            }
            
            EffectManager.Stop(levelUpEffects.Value);
        }
    }
}
