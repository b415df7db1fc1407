/*
 * Completes its step when a tool is equipped while the main player's SwitchTool input is started
 * or performed.
 */
using UnityEngine.InputSystem;

namespace World.Tutorial
{
    public class TutorialSwitchToolStepTracker : TutorialControlStepTracker
    {
        /// <summary>
        /// True from a SwitchTool callback in any phase except Canceled, until a Canceled callback
        /// arrives.
        /// </summary>
        protected bool actionPerformed;

        protected override void AddListeners()
        {
            LevelManager.I.CurrentLevel.MainPlayer.Controls.AddListener("SwitchTool", OnRotateEquippedToolAction);
            EventManager.Events.OnToolEquipped.AddListener(HandleToolEquipped);
        }

        protected override void RemoveListeners()
        {
            // The global equip listener is removed even during a restart or quit; only the
            // player's control listener is skipped then.
            EventManager.Events.OnToolEquipped.RemoveListener(HandleToolEquipped);

            if (GameManager.Restarting || GameManager.QuittingApplication)
                return;

            LevelManager.I.CurrentLevel.MainPlayer.Controls.RemoveListener("SwitchTool", OnRotateEquippedToolAction);
        }

        private void OnRotateEquippedToolAction(InputAction.CallbackContext context)
            => actionPerformed = context.phase != InputActionPhase.Canceled;

        protected void HandleToolEquipped(ToolType equippedToolType)
        {
            if (actionPerformed)
                Track();
        }
    }
}
