/*
 * Completes its step on the first update, while the step is active, in which any player is
 * sprinting.
 */
using Rennotra.ProcessManagement;

namespace World.Tutorial
{
    public class TutorialSprintStepTracker : TutorialStepTracker, IUpdate
    {
        public void OnUpdate(float deltaTime, bool force)
        {
            if (!Active)
                return;

            foreach (var player in LevelManager.I.CurrentLevel.Players)
            {
                if (player.PlayerMovement.Sprinting)
                    Track();
            }
        }
    }
}
