/*
 * Completes its step when the main player's ButtonLeft input is performed, using the control-step
 * base to add and remove that listener.
 */
using UnityEngine.InputSystem;

namespace World.Tutorial
{
    public class TutorialManualActionsStepTracker : TutorialControlStepTracker
    {
        protected override void AddListeners()
            => LevelManager.I.CurrentLevel.MainPlayer.Controls.AddListener("ButtonLeft", OnAttackAction);

        protected override void RemoveListeners()
        {
            // During a restart or quit, the main player's controls are left alone.
            if (GameManager.Restarting || GameManager.QuittingApplication)
                return;

            LevelManager.I.CurrentLevel.MainPlayer.Controls.RemoveListener("ButtonLeft", OnAttackAction);
        }

        protected void OnAttackAction(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Performed)
                return;

            Track();
        }
    }
}
