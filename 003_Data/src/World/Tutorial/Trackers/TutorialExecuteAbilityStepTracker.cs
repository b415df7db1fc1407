/*
 * Runs a tutorial step that completes when a player's active ability changes, and gives every
 * player a flat ability-damage modifier of 100000 under the key TutorialManager. The modifier and
 * the ability-change subscription are applied when the step starts and again after each
 * split-screen update. For steps already passed in the save, they are applied once the start game
 * sequence finishes.
 */
using UnityEngine;
using Data.Repositories.AbilityRepository.Entities;
using Pawns.Attributes;
using InputManagement;

namespace World.Tutorial.Trackers
{
    public class TutorialExecuteAbilityStepTracker : TutorialStepTracker
    {
        protected override void OnDestroy()
        {
            EventManager.Events.StartGameSequenceFinished.RemoveListener(OnStartGameSequenceFinished);

            // The InputManager singleton is only touched when it still exists.
            if (InputManager.I)
                InputManager.I.OnSplitScreenUpdated -= OnSplitScreenUpdated;

            base.OnDestroy();
        }

        public override void Initialize(Level level, System.Action onInitialized = null)
        {
            // The manager must be cached before StepIndex is read, because StepIndex asks the
            // manager for the step's position. The later caching call inside base.Initialize then
            // returns early.
            CacheTutorialManager(level);

            //Increase ability damage again for previously passed steps
            if (StepIndex < SaveManager.I.Game.TutorialStepIndex)
                EventManager.Events.StartGameSequenceFinished.AddListener(OnStartGameSequenceFinished);

            base.Initialize(level, onInitialized);
        }

        protected override void StartStep(Data.Tutorial.TutorialStepData stepData)
        {
            IncreaseAbilityDamage();
            // This re-adds the modifier to the current player list after each split-screen change.
            SubscribeToOnSplitScreenUpdated();
        }

        protected void OnStartGameSequenceFinished()
        {
            EventManager.Events.StartGameSequenceFinished.RemoveListener(OnStartGameSequenceFinished);
            IncreaseAbilityDamage();
            SubscribeToOnSplitScreenUpdated();
        }

        protected void SubscribeToOnSplitScreenUpdated()
            => InputManager.I.OnSplitScreenUpdated += OnSplitScreenUpdated;

        protected void OnSplitScreenUpdated() => IncreaseAbilityDamage();

        protected void IncreaseAbilityDamage()
        {
            //Make sure abilities are destroyed in one hit
            var abilityAttribute = new AttributeModifier(AttributeModifierType.AbilityDamage, Core.ValueType.Flat, new RangeF(100000));

            foreach (var player in LevelManager.I.CurrentLevel.Players)
            {
                player.Attributes.Add("TutorialManager", abilityAttribute);
                player.Combat.OnActiveAbilityChanged += HandleActiveAbilityChanged;
            }
        }

        /// <summary>
        /// This stops completion on ability changes, but the damage modifier stays on the players.
        /// </summary>
        protected override void OnTrack()
        {
            foreach (var player in LevelManager.I.CurrentLevel.Players)
                player.Combat.OnActiveAbilityChanged -= HandleActiveAbilityChanged;
        }

        protected void HandleActiveAbilityChanged(IAbilityEntity ability) => Track();
    }
}
