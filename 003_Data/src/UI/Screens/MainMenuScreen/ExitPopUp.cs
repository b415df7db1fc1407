/*
 * A quit-confirmation pop-up. Initialize stores the player and hides it. Open refreshes the
 * button-glyph prefixes and clears the press flags. It registers UIButtonRight to exit,
 * UIButtonDown to cancel and a device-type listener, then shows itself. Close removes those same
 * listeners, calls QuitCanceled on the main menu screen and hides. Each key handler shows its
 * on-screen button pressed on Started and acts on Canceled, the release.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace UI.Screens.MainMenuScreen
{
    public class ExitPopUp : MonoBehaviour
    {
        [SerializeField] private MainMenuScreen mainMenuScreen;
        [SerializeField] private Localize acceptIconText;
        [SerializeField] private Localize declineIconText;
        [SerializeField] private CustomButton exitButton;
        [SerializeField] private CustomButton cancelButton;
        private Player _player;
        // Whether each key's press was seen while the pop-up is open: the release of the press
        // that opened it does nothing.
        private bool _exitPressed;
        private bool _cancelPressed;

        public void Initialize(Player player)
        {
            _player = player;
            gameObject.SetActive(false);
        }

        public void Open()
        {
            UpdateText();
            _exitPressed = _cancelPressed = false;

            _player.Controls.AddListener("UIButtonDown", Cancel);
            _player.Controls.AddListener("UIButtonRight", ExitGame);
            EventManager.UI.OnMainPlayerDeviceTypeChanged.AddListener(UpdateText);

            gameObject.SetActive(true);

            // Every open starts with both buttons in their released state.
            exitButton.OnPointerUp(null);
            cancelButton.OnPointerUp(null);
        }

        private void UpdateText()
        {
            _player.User.TryGetTarget(out var user);
            // The glyph for the key plus a space goes before the localized text. OnLocalize(true)
            // re-renders the text with the new prefix, and it runs again whenever the main
            // player's device type changes.
            acceptIconText.TermPrefix =
                InputSpriteHandler.GetSpriteString(user, "UIButtonRight", new InputSpriteConfig("", "170", "-0.19")) + " ";
            acceptIconText.OnLocalize(true);
            declineIconText.TermPrefix =
                InputSpriteHandler.GetSpriteString(user, "UIButtonDown", new InputSpriteConfig("", "170", "-0.19")) + " ";
            declineIconText.OnLocalize(true);
        }

        public void Close()
        {
            _player.Controls.RemoveListener("UIButtonDown", Cancel);
            _player.Controls.RemoveListener("UIButtonRight", ExitGame);
            EventManager.UI.OnMainPlayerDeviceTypeChanged.RemoveListener(UpdateText);

            mainMenuScreen.QuitCanceled();
            gameObject.SetActive(false);
        }

        private void ExitGame(InputAction.CallbackContext context)
        {
            if (context.phase == InputActionPhase.Started)
            {
                _exitPressed = true;
                exitButton.OnPointerDown(null);
            }

            // Acts only on a release whose press was seen while open.
            if (context.phase != InputActionPhase.Canceled || !_exitPressed) return;

            exitButton.OnPointerUp(null);
            ExitGame();
        }

        public void ExitGame()
        {
            Application.Quit();
        }

        private void Cancel(InputAction.CallbackContext context)
        {
            if (context.phase == InputActionPhase.Started)
            {
                _cancelPressed = true;
                cancelButton.OnPointerDown(null);
            }

            if (context.phase != InputActionPhase.Canceled || !_cancelPressed) return;

            cancelButton.OnPointerUp(null);
            Cancel();
        }

        /// <summary>
        /// Cancelling goes through Close, so the main menu screen is told the quit was canceled.
        /// </summary>
        public void Cancel()
        {
            Close();
        }
    }
}
