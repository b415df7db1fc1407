/*
 * Popup for entering and redeeming a skin code for one player. Initialize must run first to supply
 * the player and the settings screen. Open switches the player's input to the "Redeem" action map,
 * binds the back button to Close and the right button to RedeemSkin, and shows the input view. A
 * successful redeem swaps to the redeemed view and rebinds the right button to Confirm, which
 * returns to an empty input view. Close unbinds everything, notifies the settings screen and hides
 * the popup.
 */
using DG.Tweening;
using I2.Loc;
using TMPro;
using UI.Screens.MainMenuScreen;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UI.Elements
{
    public class RedeemPopUp : MonoBehaviour
    {
        [SerializeField]
        private RedeemSkinCode redeemSkinCode;

        [SerializeField]
        private TMP_InputField codeText;

        [SerializeField]
        private Localize incorrectCodeText;

        [SerializeField]
        private GameObject incorrectCode;

        [SerializeField]
        private Localize acceptKeyCodeText;

        [SerializeField]
        private Localize declineKeyCodeText;

        [SerializeField]
        private Localize okKeyCodeText;
        
        [SerializeField]
        private GameObject inputContent;
        
        [SerializeField]
        private GameObject redeemedContent;
        
        [SerializeField]
        private Material uiOverlay;

        private Player _player;
        private SettingsScreen _settingsScreen;

        public void Initialize(Player player, SettingsScreen settingsScreen)
        {
            _settingsScreen = settingsScreen;
            _player = player;
        }
        
        public void Open()
        {
            redeemedContent.SetActive(false);
            inputContent.SetActive(true);
            // Debug shortcuts are switched off while the popup is open and switched back on in
            // Close.
            if (DebugManager.I.DebugMode)
            {
                DebugPanel.I.ShortcutToggle(toggle: false);
            }

            // Without a target user the method returns before binding input or activating the
            // popup, so the popup stays hidden and only its content views are reset.
            if (!_player.User.TryGetTarget(out var targetUser))
            {
                return;
            }

            targetUser.SetActionMap("Redeem");
            _player.Controls.AddListener("UIButtonDown", Close);
            _player.Controls.AddListener("UIButtonRight", RedeemSkin);
            
            // Each label gets the sprite string for its input action, plus a space, in front of
            // its localized text.
            acceptKeyCodeText.TermPrefix = $"{InputSpriteHandler.GetSpriteString(targetUser, "Enter")} ";
            acceptKeyCodeText.SetTerm(acceptKeyCodeText.Term); // To update the spritestring
            
            declineKeyCodeText.TermPrefix = $"{InputSpriteHandler.GetSpriteString(targetUser, "UIButtonDown")} ";
            declineKeyCodeText.SetTerm(declineKeyCodeText.Term); // To update the spritestring
            
            okKeyCodeText.TermPrefix = $"{InputSpriteHandler.GetSpriteString(targetUser, "Enter")} ";
            okKeyCodeText.SetTerm(okKeyCodeText.Term); // To update the spritestring
            
            incorrectCode.SetActive(false);
            gameObject.SetActive(true);
            _player.Controls.SelectionController.SetDefaultSelectable(codeText);
            
            codeText.GetComponentInChildren<TMP_SelectionCaret>().material = uiOverlay;
        }

        /// <summary>
        /// Input wrappers here act only on the Canceled phase, so each action fires once when the
        /// button is released.
        /// </summary>
        private void Close(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Canceled)
                return;
            
            Close();
        }

        public void Close()
        {
            // RedeemSkin and Confirm are both removed because either one may be bound to the right
            // button, depending on whether a code was just redeemed.
            _player.Controls.RemoveListener("UIButtonDown", Close);
            _player.Controls.RemoveListener("UIButtonRight", RedeemSkin);
            _player.Controls.RemoveListener("UIButtonRight", Confirm);
            _player.Controls.SelectionController.Deselect();
            _settingsScreen.ClosedRedeem();
            if (DebugManager.I.DebugMode)
            {
                DebugPanel.I.ShortcutToggle(toggle: true);
            }
            
            gameObject.SetActive(false);
        }
        
        private void RedeemSkin(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Canceled)
                return;
            
            RedeemSkin();
        }

        public void RedeemSkin()
        {
            // The redeem result decides the view; a result not matched below leaves the popup as
            // it is.
            var skinRedeemType = redeemSkinCode.Redeem(codeText.text);

            switch (skinRedeemType)
            {
                case RedeemSkinCode.SkinRedeemType.Success:
                    incorrectCode.SetActive(false);
                    redeemedContent.SetActive(true);
                    inputContent.SetActive(false);
                    // The right button now confirms the success message instead of redeeming
                    // again; Confirm swaps the binding back.
                    _player.Controls.RemoveListener("UIButtonRight", RedeemSkin);
                    _player.Controls.AddListener("UIButtonRight", Confirm);
                    break;
                case RedeemSkinCode.SkinRedeemType.AlreadyUnlocked:
                    incorrectCode.SetActive(true);
                    incorrectCodeText.SetTerm("alreadyUnlocked");
                    break;
                case RedeemSkinCode.SkinRedeemType.CodeInvalid:
                    incorrectCode.SetActive(true);
                    incorrectCodeText.SetTerm("codeInvalid");
                    break;
            }
        }
        
        private void Confirm(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Canceled)
                return;
            
            Confirm();
        }

        public void Confirm()
        {
            _player.Controls.AddListener("UIButtonRight", RedeemSkin);
            _player.Controls.RemoveListener("UIButtonRight", Confirm);
            // Clears the entered code so the next redeem starts from an empty field.
            codeText.text = "";
            redeemedContent.SetActive(false);
            inputContent.SetActive(true);
        }

        public void UpdateField()
        {
            var inputString = codeText.text;
            // Removes every space, so "AB CD 12" becomes "ABCD12", and hides any earlier error
            // message.
            inputString = inputString.Replace(" ", "");

            codeText.text = inputString;
            incorrectCode.SetActive(false);
        }
    }
}
