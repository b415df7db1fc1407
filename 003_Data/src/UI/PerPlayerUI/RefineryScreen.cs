/*
 * Builds the shared behaviour of the refinery screens: the input bindings, the accept and back
 * button handling, and the coloured rows that list required resources. Initialize turns the two
 * inspector colours into hex strings before anything else runs. Open resets the player's controls
 * and binds three UI actions. Close unbinds them, puts the input user back on the "Player" action
 * map and hands control back to the refinery. Subclasses fill `refinery`, `requirements`,
 * `products` and `resourcesAvailable`, and override RefineButton, which the accept action calls.
 */
using System;
using System.Linq;
using Data;
using Rennotra.ProcessManagement;
using I2.Loc;
using InputManagement;
using InputActionType = InputManagement.InputActions;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UI.PerPlayerUI
{
    /// <summary>
    /// Common functionality across <see cref="ResourceInfo"/> based screens.
    /// </summary>
    public class RefineryScreen : PlayerScreen
    {
        [SerializeField] protected Localize title;
        [SerializeField] protected Image refineryIcon;
        /// <summary>
        /// One row per requirement slot; SetRequirementText addresses rows by requirement index, so
        /// there must be at least as many rows as a refinery lists requirements.
        /// </summary>
        [SerializeField] protected RequirementElement[] requirementElements;
        [SerializeField] protected InfoPopup notEnoughResources;
        [SerializeField] protected CustomButton acceptButton;
        [SerializeField] protected CustomButton exitButton;
        [SerializeField] protected TextMeshProUGUI acceptButtonControls;
        [SerializeField] protected TextMeshProUGUI exitButtonControls;
        [SerializeField] protected RectTransform requirementInfoRect;
        /// <summary>
        /// Panel height picked by how many requirement rows are active: entry n-1 is used when n
        /// rows show, so it needs at least as many entries as requirementElements has rows.
        /// </summary>
        [SerializeField] protected float[] requirementInfoHeights;

        [Space] [SerializeField] private Color enoughResourcesColor = Color.green;
        [SerializeField] private Color notEnoughResourcesColor = Color.red;

        /// <summary>
        /// -1 until a subclass reads the tier from the save data.
        /// </summary>
        protected int currentTier = -1;
        protected Refinery refinery;
        protected ProductInfo[] products;
        protected ResourceInfo[] requirements;
        /// <summary>
        /// True only when the player holds at least the listed amount of every requirement;
        /// subclasses set it when recomputing requirements.
        /// </summary>
        protected bool resourcesAvailable;
        
        /// <summary>
        /// Six-digit RGB hex with no '#' and no alpha, ready to drop into a `&lt;color=#...&gt;`
        /// rich-text tag.
        /// </summary>
        protected string AvailableColor;
        protected string UnavailableColor;

        public override void Initialize(Player player)
        {
            // Done before base.Initialize, so the colour strings already exist for anything the
            // base initialization triggers.
            AvailableColor = ColorUtility.ToHtmlStringRGB(enoughResourcesColor);
            UnavailableColor = ColorUtility.ToHtmlStringRGB(notEnoughResourcesColor);
            
            base.Initialize(player);
        }

        public override void Open(bool animate = true)
        {
            // A second Open while open would bind the same listeners twice, so it returns early.
            if (Opened)
            {
                return;
            }
            
            
            base.Open(animate);

            notEnoughResources.Clear();
            // Clears whatever actions were bound before, so only this screen's three UI listeners
            // answer while it is open.
            Player.Controls.ResetActions();
            Player.Controls.AddListener(InputActionType.UIButtonDown, OnBackButton);
            Player.Controls.AddListener(InputActionType.UIMenu, OnBackButton);
            Player.Controls.AddListener(InputActionType.UIButtonRight, OnSelectButton);

            // The result of TryGetTarget is not checked; on failure `user` keeps its default value
            // and goes on into the sprite lookups.
            Player.User.TryGetTarget(out InputUser user);

            acceptButtonControls.text =
                InputSpriteHandler.GetSpriteString(user, InputActionType.UIButtonRight, new InputSpriteConfig("", "170", "-0.19"));
            exitButtonControls.text = 
                InputSpriteHandler.GetSpriteString(user, InputActionType.UIButtonDown, new InputSpriteConfig("", "170", "-0.19"));
        }

        public override void Close(bool animate = true)
        {
            // Guard keeps a repeated Close from unbinding listeners or handing control back to the
            // refinery a second time.
            if (!Opened)
            {
                return;
            }

            base.Close();
            
            if (Player.User.TryGetTarget(out InputUser user))
            {
                // Switches the input user back to gameplay controls; this is skipped when the weak
                // reference no longer has a target.
                user.SetActionMap("Player");
            }
            
            Player.Controls.SelectionController.Deselect();
            
            Player.Controls.RemoveListener(InputActionType.UIButtonDown, OnBackButton);
            Player.Controls.RemoveListener(InputActionType.UIMenu, OnBackButton);
            Player.Controls.RemoveListener(InputActionType.UIButtonRight, OnSelectButton);

            // Runs after this screen's listeners are removed, so the refinery takes the controls
            // back without two sets bound.
            refinery.SetControlListeners();
            refinery.RemoveInteractingPlayerGraphics();
        }
        
        /// <summary>
        /// Empty in the base class; the accept action calls it on Performed, so a subclass that
        /// does not override it makes accept a no-op.
        /// </summary>
        public virtual void RefineButton() { }
        
        /// <summary>
        /// Fills one requirement row in two chained async loads: first the resource data by type
        /// name, then that resource's overlay sprite asset. Only then is the row written and
        /// activated. The row is chosen by index, so rows keep their slots whatever order the loads
        /// finish in.
        /// </summary>
        protected void SetRequirementText(ResourceInfo requirement, string amount, int index, string color)
        {
            AssetData.LoadResourceData($"{requirement.Type}", resourceData =>
            {
                AssetManager.LoadSpriteAsset($"SpriteAssets/LevelResources/{resourceData.SpriteAsset}Overlay.asset", () =>
                {
                    string requirementAmount = $"<sprite=\"{resourceData.SpriteAsset}Overlay\" index=0> {amount}";

                    requirementElements[index].SetText($"Resources/{requirement.Type}", requirementAmount, color);
                    
                    requirementElements[index].gameObject.SetActive(true);
                    
                    // Counts rows active at this moment, so the panel grows as each callback
                    // lands; with two rows active it uses requirementInfoHeights[1].
                    int activeCount = requirementElements.Count(x => x.gameObject.activeSelf);
                    requirementInfoRect.sizeDelta = new Vector2(requirementInfoRect.sizeDelta.x,
                        requirementInfoHeights[activeCount - 1]);
                });
            });
        }

        private void OnBackButton(InputAction.CallbackContext context)
        {
            // Started shows the pressed look and Performed acts and releases; other phases, such
            // as Canceled, are ignored.
            switch (context.phase)
            {
                case InputActionPhase.Started:
                    exitButton.OnPointerDown(null);
                    break;
                case InputActionPhase.Performed:
                    Close();
                    exitButton.OnPointerUp(null);
                    break;
            }
        }

        private void OnSelectButton(InputAction.CallbackContext context)
        {
            switch (context.phase)
            {
                case InputActionPhase.Started:
                    acceptButton.OnPointerDown(null);
                    break;
                case InputActionPhase.Performed:
                    RefineButton();
                    acceptButton.OnPointerUp(null);
                    break;
            }
        }
    }
}
