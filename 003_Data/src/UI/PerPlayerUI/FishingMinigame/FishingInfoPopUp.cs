using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.InputSystem;

namespace UI.PerPlayerUI.FishingMinigame
{
    /// <summary>
    /// Shown after a catch: fish again or leave. While shown, the player's UI map is on and the
    /// right button restarts while the down button exits; the buttons of the popup do the same.
    /// </summary>
    public class FishingInfoPopUp : MonoBehaviour
    {
        [SerializeField] private Localize restartText;
        [SerializeField] private Localize exitText;

        private Player _player;
        private bool _shown;

        public event Action Restart;
        public event Action Exit;

        public void Initialize(FishingScreen fishingScreen, Player player)
        {
            _player = player;
            // Closing the fishing screen takes the popup and its listeners down with it.
            fishingScreen.OnClosed.AddListener(Hide);
        }

        public void Show()
        {
            gameObject.SetActive(true);

            if (_shown)
                return;

            _shown = true;

            if (_player.User.TryGetTarget(out InputManagement.InputUser user))
            {
                user.SetActionMap("UI");

                restartText.TermPrefix = $"{InputSpriteHandler.GetSpriteString(user, "UIButtonRight")} ";
                restartText.SetTerm(restartText.Term);
                exitText.TermPrefix = $"{InputSpriteHandler.GetSpriteString(user, "UIButtonDown")} ";
                exitText.SetTerm(exitText.Term);
            }

            _player.Controls.AddListener("UIButtonRight", OnRestartButton);
            _player.Controls.AddListener("UIButtonDown", OnExitButton);
        }

        public void Hide()
        {
            if (_shown)
            {
                _shown = false;
                _player.Controls.RemoveListener("UIButtonRight", OnRestartButton);
                _player.Controls.RemoveListener("UIButtonDown", OnExitButton);
            }

            gameObject.SetActive(false);
        }

        /// <summary>
        /// The popup is hidden before the listeners run, so a restart can show it again later.
        /// </summary>
        public void RestartButton()
        {
            if (!_shown)
                return;

            SoundManager.I.ButtonClick(SoundManager.ButtonType.Default);
            Hide();
            Restart?.Invoke();
        }

        public void ExitButton()
        {
            if (!_shown)
                return;

            SoundManager.I.ButtonClick(SoundManager.ButtonType.Default);
            Hide();
            Exit?.Invoke();
        }

        private void OnRestartButton(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Performed)
                return;

            RestartButton();
        }

        private void OnExitButton(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Performed)
                return;

            ExitButton();
        }
    }
}
