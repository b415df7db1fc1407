/*
 * A world-space billboard for a multiplayer interactable, shown to one player. Setup stores the
 * interactable, runs the base setup with that player, then calls UpdateUI. UpdateUI asks the
 * interactable for this player's visibility, interaction text, wait text and toggle arrays, and
 * applies them to the serialized objects. It then moves the whole billboard onto the player
 * camera's layer. The toggle arrays are applied by position, so slot i of each serialized array
 * follows element i of the matching toggle array.
 */
using UnityEngine;

namespace UI.World
{
    public class MultiplayerInteractableUI : BillboardUI
    {
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private I2.Loc.Localize interactionText;
        [SerializeField] private I2.Loc.Localize waitText;
        [SerializeField] private GameObject[] checkmarks;
        [SerializeField] private GameObject[] playerIndicators;
        [SerializeField] private GameObject[] indicatorBackgrounds;
        [SerializeField] private GameObject[] indicatorGenericBackgrounds;
        
        private MultiplayerInteractable _interactable;
        private bool _hasInteractionPrompt;
        /// <summary>
        /// Exposes the player passed to the base setup.
        /// </summary>
        public Player CachedPlayer => Player;

        public void Setup(MultiplayerInteractable interactable, Player player)
        {
            _interactable = interactable;
            base.Setup(player);
            UpdateUI();
        }
        
        public void UpdateUI()
        {
            ToggleVisibility(_interactable.GetUIVisibility(Player));
            UpdateInteractionText();
            UpdateWaitText();
            // Runs after UpdateInteractionText on purpose: this toggle decides the final active
            // state of both texts, though a prompt without text or input key stays hidden.
            ToggleWaitText(_interactable.GetWaitTextToggle(Player));
            TogglePlayerIndicators(_interactable.GetPlayerIndicatorToggles(Player));
            ToggleIndicatorBackgrounds(_interactable.GetIndicatorBackgroundToggles());
            ToggleCheckmarks(_interactable.GetCheckmarkToggles());
            UpdateLayer();
        }

        private void ToggleVisibility(bool toggle)
        {
            // Only alpha changes; the object stays active.
            canvasGroup.alpha = toggle ? 1 : 0;
        }

        private void UpdateInteractionText()
        {
            string text = _interactable.GetInteractionText(Player);

            string inputActionKey = _interactable.GetInteractionInputActionKey();
            
            // With no text or no input key the prompt is hidden, and ToggleWaitText keeps it
            // hidden in the same UpdateUI call.
            _hasInteractionPrompt = !string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(inputActionKey);
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(inputActionKey))
            {
                interactionText.gameObject.SetActive(false);
                return;
            }

            // If the player's user can't be resolved, the prefix and term keep their earlier
            // values; the text's active state is still set by ToggleWaitText.
            if (!Player.User.TryGetTarget(out InputManagement.InputUser user)) return;

            // The glyph for the interactable's input key plus a space goes before the localized
            // text.
            interactionText.TermPrefix = InputSpriteHandler.GetSpriteString(user, inputActionKey) + " ";
            interactionText.SetTerm(text);
        }

        private void UpdateWaitText()
        {
            waitText.SetTerm(_interactable.GetWaitText());
        }

        private void ToggleWaitText(bool toggle)
        {
            waitText.gameObject.SetActive(toggle);
            interactionText.gameObject.SetActive(!toggle && _hasInteractionPrompt);
        }

        private void TogglePlayerIndicators(bool[] toggles)
        {
            // The loop runs over the toggle array's length, so the serialized array must be at
            // least that long.
            for (int i = 0; i < toggles.Length; i++)
            {
                TogglePlayerIndicator(i, toggles[i]);
            }
        }

        private void TogglePlayerIndicator(int index, bool toggle)
        {
            playerIndicators[index].SetActive(toggle);
        }

        private void ToggleIndicatorBackgrounds(bool[] toggles)
        {
            for (int i = 0; i < toggles.Length; i++)
            {
                ToggleIndicatorBackground(i, toggles[i]);
            }
        }

        /// <summary>
        /// Each slot shows either its specific background or its generic one, never both.
        /// </summary>
        private void ToggleIndicatorBackground(int index, bool toggle)
        {
            indicatorBackgrounds[index].SetActive(toggle);
            indicatorGenericBackgrounds[index].SetActive(!toggle);
        }

        private void ToggleCheckmarks(bool[] toggles)
        {
            for (int i = 0; i < toggles.Length; i++)
            {
                ToggleCheckmark(i, toggles[i]);
            }
        }

        private void ToggleCheckmark(int index, bool toggle)
        {
            checkmarks[index].SetActive(toggle);
        }

        private void UpdateLayer()
        {
            // Puts the billboard and all its children on the layer of this player's camera object.
            Misc.LayerChanger.ChangeLayerRecursively(_cachedTransform, _playerCameraController.gameObject.layer);
        }
    }
}
