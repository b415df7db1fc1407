/*
 * Completes its step when the main player's Move input reaches the Performed phase; started or
 * canceled callbacks are ignored.
 */
using UnityEngine.InputSystem;

namespace World.Tutorial
{
    public class TutorialMoveStepTracker : TutorialControlStepTracker
    {
        protected override void AddListeners()
            => LevelManager.I.CurrentLevel.MainPlayer.Controls.AddListener("Move", OnMoveAction);

        protected override void RemoveListeners()
        {
            // No removal is attempted while restarting or quitting, so the current level's main
            // player is not touched then.
            if (GameManager.Restarting || GameManager.QuittingApplication)
                return;

            LevelManager.I.CurrentLevel.MainPlayer.Controls.RemoveListener("Move", OnMoveAction);
        }

        protected void OnMoveAction(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Performed)
                return;

            Track();
        }
    }
}
