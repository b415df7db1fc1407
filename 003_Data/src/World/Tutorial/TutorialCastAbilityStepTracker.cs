/*
 * Completes its step when a player finishes casting, by checking each player's combat state on
 * every update while the step is active. It enables the ability action when the step starts or has
 * already been passed, since TutorialLevel.Initialize disables it.
 */
using Pawns.Attributes;
using Rennotra.ProcessManagement;

namespace World.Tutorial
{
    public class TutorialCastAbilityStepTracker : TutorialStepTracker, IUpdate
    {
        public override void Initialize(Level level, System.Action onInitialized = null)
        {
            CacheTutorialManager(level);

            //Enable ability for previously passed steps
            if (StepIndex < SaveManager.I.Game.TutorialStepIndex)
                Pawns.Player.PlayerActions.AbilityEnabled = true;

            base.Initialize(level, onInitialized);
        }

        protected override void StartStep(Data.Tutorial.TutorialStepData stepData)
            => Pawns.Player.PlayerActions.AbilityEnabled = true;

        public void OnUpdate(float deltaTime, bool force)
        {
            if (!Active)
                return;

            foreach (var player in LevelManager.I.CurrentLevel.Players)
            {
                var combat = player.Combat;

                // Tracks when a cast is in progress and the casted ability is the same as the
                // casting one.
                if (combat.AbilityInCasting && combat.CastedAbility == combat.CastingAbility)
                    Track();
            }
        }
    }
}
