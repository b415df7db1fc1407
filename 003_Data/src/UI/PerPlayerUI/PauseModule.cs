/*
 * Lets any player's View or Menu button open the shared pause screen. AddListener subscribes
 * OnMenuButton on every player in the current level. A press closes each player's open screens,
 * raises the game-save event, then OpenPauseScreen unsubscribes all players before opening the
 * pause screen through GameUI, so further presses do nothing until AddListener runs again.
 */
using UnityEngine.InputSystem;

namespace UI.PerPlayerUI
{
    public class PauseModule
    {
        private readonly PlayerCanvas _playerCanvas;
        private readonly Player _player;

        public PauseModule(PlayerCanvas playerCanvas, Player player)
        {
            _playerCanvas = playerCanvas;
            _player = player;
        }

        public void AddListener()
        {
            foreach (Player player in LevelManager.I.CurrentLevel.Players)
            {
                player.Controls.AddListener("View", OnMenuButton);
                player.Controls.AddListener("Menu", OnMenuButton);
            }
        }

        public void OpenPauseScreen(bool animate = true)
        {
            // Listeners are removed before the screen opens, so a second press cannot reopen
            // pause.
            RemoveListener();
            GameUI.I.OpenScreen(GameScreenType.Pause, false, false, animate);
        }

        public void RemoveListener()
        {
            foreach (Player player in LevelManager.I.CurrentLevel.Players)
            {
                player.Controls.RemoveListener("View", OnMenuButton);
                player.Controls.RemoveListener("Menu", OnMenuButton);
            }
        }

        private void OnMenuButton(InputAction.CallbackContext context)
        {
            // Started and canceled callbacks also arrive here, and only the performed phase goes
            // on, so one press acts once.
            if (context.phase != InputActionPhase.Performed)
                return;
            if (DebugPanel.isPanelOpened)
                return;

            foreach (Player player in LevelManager.I.CurrentLevel.Players)
            {
                player.PlayerCanvas.Screens.CloseAllOpened();
            }

            EventManager.Events.OnStartGameSave.Invoke();
            OpenPauseScreen();
        }
    }
}
