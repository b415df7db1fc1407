/*
 * Runs a per-player fish shop where FishOil buys either a timed effect or a character skin.
 * Initialize wires the effect buttons and the skin button to this screen. When a button is
 * selected it calls SelectedEffect or SelectedCharacterSkin, which records it as the current
 * button and fills either the effect panel or the skin preview panel. Open registers the Submit,
 * back and FishOil-change listeners and Close removes them, so Submit reaches the selected
 * button's Buy only while the screen is open. Initialize must run before Open, and a button must
 * be selected before Submit or a FishOil change arrives.
 */
using DG.Tweening;
using I2.Loc;
using VALLALIO.UI.Elements;
using TMPro;
using UI.PerPlayerUI.FishingMinigame;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static AssetData;

namespace UI.PerPlayerUI
{
    public class FishShopScreen : PlayerScreen
    {
        #region Properties

        /// <summary>
        /// Passed to the selection controller in Setup as its default selectable, so navigation has
        /// a starting point after the deselect that comes before it.
        /// </summary>
        [SerializeField] private Selectable defaultSelectable = null;
        [SerializeField] private FishShopEffectButton[] fishShopEffectButtons = null;
        /// <summary>
        /// Holds one button rather than an array, and is initialized after all effect buttons.
        /// </summary>
        [SerializeField] private FishShopSkinButton fishShopSkinButtons = null;

        //Effect description
        [SerializeField] private GameObject effectDescription = null;
        [SerializeField] private Localize effectTitleText = null;
        [SerializeField] private Localize effectDescriptionText = null;
        /// <summary>
        /// Receives Param1, the effect's Value, which the localized description term formats into
        /// its text.
        /// </summary>
        [SerializeField] private LocalizationParamsManager effectDescriptionTextParams = null;
        /// <summary>
        /// Shared by both panels: it shows the Submit icon and price for an effect, and the unlock
        /// or unlocked label for a skin.
        /// </summary>
        [SerializeField] private TextMeshProUGUI costText = null;
        [SerializeField] private TextMeshProUGUI timeText = null;
        [SerializeField] private Localize moveText = null;
        [SerializeField] private Localize exitText = null;
        /// <summary>
        /// Backdrop of the buy prompt; its sprite switches between default and disabled by
        /// affordability or ownership, and it is hidden while the skin progress bar shows.
        /// </summary>
        [SerializeField] private Image buttonImage = null;

        //Skin description
        [SerializeField] private GameObject characterDescription = null;
        [SerializeField] private Preview characterPreview = null;
        [SerializeField] private Orientation previewOrientation;
        /// <summary>
        /// Its Param1 gets the remaining FishOil text, and its GameObject is shown only while a
        /// skin is still unaffordable.
        /// </summary>
        [SerializeField] private LocalizationParamsManager skinDescriptionTextParams = null;
        [SerializeField] private Image progressBar = null;
        [SerializeField] private GameObject progressBarParent = null;
        /// <summary>
        /// Default colors the cost text when the player can pay for an effect or has not yet
        /// unlocked a skin; disabledColor covers the other cases.
        /// </summary>
        [SerializeField] private Color defaultColor;
        [SerializeField] private Color disabledColor;
        [SerializeField] private Sprite defaultButtonSprite;
        [SerializeField] private Sprite disabledButtonSprite;

        [SerializeField] private InfoPopup notEnoughResource = null;

        [SerializeField] [Header("Sound")] private SoundData enterShopSound = null;
        [SerializeField] private SoundData buySound = null;

        private PreviewObject _currentPreviewObject = null;
        /// <summary>
        /// Set only while an effect is shown; SetTimer reads it, and selecting a skin or closing
        /// the screen clears it.
        /// </summary>
        private Data.Repositories.EffectUIRepository.IEffectUIEntity _selectedEffect = null;
        private InteractableFishingShop _interactableFishingShop = null;

        /// <summary>
        /// Last button reported through SelectedEffect or SelectedCharacterSkin; Submit and FishOil
        /// changes act on it.
        /// </summary>
        private FishShopButton _selectedButton = null;
        /// <summary>
        /// First animator of the most recently instantiated skin preview; SkinBought plays its
        /// animation on this animator.
        /// </summary>
        private Animator _skinAnimator = null;

        /// <summary>
        /// Every price on this screen is in FishOil, and this value also picks which resource icon
        /// sprite asset is loaded.
        /// </summary>
        private const ResourceType CostType = ResourceType.FishOil;
        private bool _skinBought;

        #endregion

        /// <summary>
        /// Each button receives the player and this screen so it can report its selection back; the
        /// not-enough-resource popup is reset here before any use.
        /// </summary>
        public override void Initialize(Player player)
        {
            base.Initialize(player);

            foreach (FishShopEffectButton fishShopButton in fishShopEffectButtons)
                fishShopButton.Initialize(player, this);

            notEnoughResource.Clear();
            fishShopSkinButtons.Initialize(player, this);
        }

        public override void Open(bool animate = true)
        {
            // A repeated Open is ignored, so the listeners below are never added twice.
            if (Opened)
                return;

            _skinBought = false;
            Sound.PlaySound(enterShopSound);
            
            base.Open(animate);
            // Player HUD content stays hidden for as long as the shop is open; Close shows it
            // again.
            Player.PlayerCanvas.HidableContent.Hide(true);
			
            characterPreview.Setup();
            // Release is hooked to OnClosed so the preview set up on the line above is released
            // when the screen closes.
            OnClosed.AddListener(characterPreview.Release);
            // Any FishOil change re-runs the selected button's OnSelect so that affordability
            // colors and skin progress are redrawn.
            EventManager.Events.ResourceCountChanged.AddListener(OnResourceAdded);

            Setup();
        }

        public void SetReference(InteractableFishingShop interactableFishingShop)
        {
            _interactableFishingShop = interactableFishingShop;
        }

        private void OnResourceAdded(ResourceType resourceType)
        {
            if (resourceType != ResourceType.FishOil) 
                return;

            // The button's OnSelect calls back into SelectedEffect or SelectedCharacterSkin, which
            // re-read the current FishOil amount.
            _selectedButton.OnSelect(null);
        }

        private void Setup()
        {
            // Clears the highlight left on effect buttons from the previous visit.
            foreach (FishShopEffectButton effectButton in fishShopEffectButtons)
                effectButton.DeselectVisual();

            // The result is not checked; user is only used to build input icon strings below.
            Player.User.TryGetTarget(out InputManagement.InputUser user);
            Player.Controls.SelectionController.Deselect();
            Player.Controls.SelectionController.SetDefaultSelectable(defaultSelectable);
            // Listeners are added at priority 1, and Close and OnPairingScreenOpen pass the same
            // name, handler and priority to remove them.
            Player.Controls.AddListener("UIButtonDown", OnBackButton, 1);
            Player.Controls.AddListener("Submit", Buy, 1); 
            Player.Controls.AddListener("UIMenu", OnBackButton, 1);

            // The prefix is the icon of the user's Move binding plus a space, placed before the
            // localized navigate text.
            moveText.TermPrefix = InputSpriteHandler.GetSpriteString(user, "Move") + " ";
            moveText.SetTerm("navigate");

            exitText.TermPrefix = InputSpriteHandler.GetSpriteString(user, "UIButtonDown") + " ";
            exitText.SetTerm("close");
        }

        private void OnBackButton(InputAction.CallbackContext context)
        {
            // Acts on release (Canceled phase), not on press.
            if (context.phase != InputActionPhase.Canceled) 
                return;
            Close();
        }

        public override void Close(bool animate = true)
        {
            // Closing an already closed screen does nothing, which keeps the listener removals
            // below from running twice.
            if (!Opened)
                return;

            base.Close(animate);

            SoundManager.I.BoosterCardScreen(1);
            
            Player.PlayerCanvas.HidableContent.Show(true);
            
            _selectedEffect = null;

            OnClosed.RemoveListener(characterPreview.Release);
            EventManager.Events.ResourceCountChanged.RemoveListener(OnResourceAdded);
            
            // Hands input back to the Player action map, but only if the user reference can still
            // be resolved.
            if (Player.User.TryGetTarget(out InputManagement.InputUser user))
                user.SetActionMap("Player");

            Player.Controls.SelectionController.Deselect();
            Player.Controls.RemoveListener("Submit", Buy, 1);
            Player.Controls.RemoveListener("UIButtonDown", OnBackButton, 1);
            Player.Controls.RemoveListener("UIMenu", OnBackButton, 1);
        }

        private void OnPairingScreenOpen()
        {
            _selectedEffect = null;
            
            Player.Controls.SelectionController.Deselect();

            OnClosed.RemoveListener(characterPreview.Release);
            EventManager.Events.ResourceCountChanged.RemoveListener(OnResourceAdded);

            Player.Controls.RemoveListener("Submit", Buy, 1);
            Player.Controls.RemoveListener("UIButtonDown", OnBackButton, 1);
            Player.Controls.RemoveListener("UIMenu", OnBackButton, 1);

            base.Close();
        }

        #region Effect Screen

        /// <summary>
        /// Shows the effect panel: the title and description terms are built as BoosterCards/ plus
        /// the entity's key, and the cost text shows the price.
        /// </summary>
        public void SelectedEffect(FishShopButton button, Data.Repositories.EffectUIRepository.IEffectUIEntity effectUIEntity, int cost)
        {
            _selectedButton = button;
            _selectedEffect = effectUIEntity;

            effectDescription.SetActive(true);
            characterDescription.SetActive(false);

            effectTitleText.SetTerm($"BoosterCards/{effectUIEntity.TitleKey}");
            effectDescriptionTextParams.SetParameterValue("Param1", $"{effectUIEntity.Value}");
            effectDescriptionText.SetTerm($"BoosterCards/{effectUIEntity.DescriptionKey}");

            // Affordability compares the stored FishOil amount with cost; for example, 80 oil
            // against a cost of 100 selects the disabled color and sprite.
            bool hasResource = SaveManager.I.Resources.GetResourceAmount(ResourceType.FishOil) >= cost;
            costText.color = hasResource ? defaultColor : disabledColor;
            buttonImage.gameObject.SetActive(true);
            buttonImage.sprite = hasResource ? defaultButtonSprite : disabledButtonSprite;

            Player.User.TryGetTarget(out InputManagement.InputUser user);
            // The price is written first without the currency icon, so it still shows if the icon
            // lookup below fails.
            costText.text = InputSpriteHandler.GetSpriteString(user, "Submit") + " " + MathExt.GetNumberWithSuffix(cost);

            // Without UI data for FishOil the method returns here, so neither the icon nor
            // SetTimer runs for this selection.
            if (!AssetManager.I.Assets.GetResourceUIData(CostType, out ResourceUIData data))
                return;
            
            // The sprite asset loads asynchronously, and the callback rewrites the same text with
            // an inline TextMeshPro sprite tag appended.
            AssetManager.LoadSpriteAsset($"SpriteAssets/LevelResources/{data.SpriteAsset}Overlay.asset", () =>
                costText.text = InputSpriteHandler.GetSpriteString(user, "Submit") + " " + MathExt.GetNumberWithSuffix(cost) + $"<sprite=\"{data.SpriteAsset}Overlay\" index=0>"
            );

            SetTimer();
        }

        #endregion

        #region Skin Screen

        /// <summary>
        /// Shows the skin panel and its preview. An owned or affordable skin gets the unlock
        /// prompt; any other skin gets a progress bar toward its cost.
        /// </summary>
        public void SelectedCharacterSkin(FishShopButton button, AssetReferenceT<GameObject> skinReference, int cost)
        {
            _selectedButton = button;
            _selectedEffect = null;
            effectDescription.SetActive(false);
            characterDescription.SetActive(true);

            bool hasResource = SaveManager.I.Resources.GetTotal(ResourceType.FishOil) >= cost;
            bool hasSkin = SaveManager.I.Skins.SkinUnlocked(skinReference.AssetGUID);
            Player.User.TryGetTarget(out InputManagement.InputUser user);
            ShowSkinPreview(skinReference);
            // Ownership wins: an owned skin goes to SetupSkinUnlock with hasSkin true whatever the
            // balance.
            if (hasResource || hasSkin)
                SetupSkinUnlock(hasSkin, user);
            else
                SetupSkinProgress(cost);
        }

        /// <summary>
        /// When hasSkin is true it shows the localized unlocked text in disabled styling; otherwise
        /// it shows the Submit icon plus unlock in default styling.
        /// </summary>
        private void SetupSkinUnlock(bool hasSkin, InputManagement.InputUser user)
        {
            buttonImage.gameObject.SetActive(true);
            skinDescriptionTextParams.gameObject.SetActive(false);
            progressBarParent.SetActive(false);

            costText.color = hasSkin ? disabledColor : defaultColor;
            buttonImage.sprite = hasSkin ? disabledButtonSprite : defaultButtonSprite;
            costText.text = hasSkin ? LocalizationManager.GetTranslationOrDefault("unlocked") : InputSpriteHandler.GetSpriteString(user, "Submit") + " " + LocalizationManager.GetTranslationOrDefault("unlock");
        }

        /// <summary>
        /// Reached only when the FishOil total is below cost and the skin is not owned.
        /// </summary>
        private void SetupSkinProgress(int cost)
        {
            buttonImage.gameObject.SetActive(false);
            skinDescriptionTextParams.gameObject.SetActive(true);
            progressBarParent.SetActive(true);

            if (!AssetManager.I.Assets.GetResourceUIData(CostType, out ResourceUIData data))
                return;

            AssetManager.LoadSpriteAsset($"SpriteAssets/LevelResources/{data.SpriteAsset}Overlay.asset", () =>
            {

                var costIcon = $"<sprite=\"{data.SpriteAsset}Overlay\" index=0>";
                // The remaining cost is read when the icon finishes loading; for example, a cost
                // of 120 with 30 owned shows 90 followed by the icon.
                var remainingCostText = "<size=29><color=black>" + MathExt.GetNumberWithSuffix(cost - SaveManager.I.Resources.GetTotal(CostType)) + costIcon + "</size></color>";
                skinDescriptionTextParams.SetParameterValue("Param1", remainingCostText);
            });

            // The cast to float makes the division fractional, so 30 / 120 gives 0.25; because the
            // total is below cost here, the fill stays under 1.
            float progress = (float) SaveManager.I.Resources.GetTotal(CostType) / cost;
            progressBar.fillAmount = progress;
        }

        /// <summary>
        /// Reuses a preview already cached under the asset GUID; otherwise it loads, instantiates
        /// and caches one asynchronously.
        /// </summary>
        private void ShowSkinPreview(AssetReference skinReference)
        {
            if (characterPreview.Show(skinReference.AssetGUID))
                _currentPreviewObject = characterPreview.Scene.Get(skinReference.AssetGUID);
            else
            {
                AssetManager.LoadAsset<PawnSkin>(skinReference, (PawnSkin pawnSkinPrefab) =>
                {
                    PawnSkin instancedSkin = Instantiate(pawnSkinPrefab);
                    _currentPreviewObject = GameUI.I.ConvertToPreviewObject(instancedSkin.gameObject);
                    _currentPreviewObject.Initialize(characterPreview.Scene, previewOrientation);
                    _currentPreviewObject.FindAnimators();
                    // Only the first animator found is kept.
                    _skinAnimator = _currentPreviewObject.Animators[0];
                    // Unscaled time keeps the preview animating whatever Time.timeScale is.
                    _skinAnimator.updateMode = AnimatorUpdateMode.UnscaledTime;
                    // A zero-length update applies the initial pose before the first rendered
                    // frame.
                    _skinAnimator.Update(0);
                    // Caching under the GUID makes the next selection of this skin take the Show
                    // branch.
                    characterPreview.Add(skinReference.AssetGUID, _currentPreviewObject);
                });
            }
        }

        public void NotEnoughResourceInfo()
        {
            notEnoughResource.Show();
        }
        #endregion

        private void SetTimer()
        {
            // Only effects have a lifetime, so a skin selection shows no timer.
            if (_selectedEffect == null)
                return;

            // The effect's Lifetime is formatted by FloatToTime once the asynchronous repository
            // lookup returns.
            AssetManager.I.Assets.EffectRepository.Get(_selectedEffect.Id, (Data.Repositories.EffectRepository.Effects.Entities.EffectEntity effectEntity) => timeText.text = TextModifications.FloatToTime(effectEntity.Lifetime));
        }

        private void Buy(InputAction.CallbackContext context)
        {
            // Like the back button, this acts on release rather than press.
            if (context.phase != InputActionPhase.Canceled)
                return;

            BuyButton();
        }

        public void BuyButton()
        {
            // buySound plays after the button's Buy whether or not that purchase went through.
            _selectedButton.Buy();

            Sound.PlaySound(buySound);
        }

        public void SkinBought()
        {
            _skinBought = true;
            // Plays the Ready state on layer 4 of the kept animator.
            _skinAnimator.Play("Ready", 4);
        }
    }
}
