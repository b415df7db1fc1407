/*
 * Drives the shop's skin offer. It shows a price or a check mark depending on whether the skin is
 * unlocked, reports its selection to FishShopScreen, and unlocks and applies the skin when bought
 * with enough FishOil. Initialize must run first, because the other methods read the saves, player
 * and screen it caches. Visual state objects switch between default and selected, and each is told
 * whether the skin is owned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static AssetData;

namespace UI.PerPlayerUI
{
    public class FishShopSkinButton : FishShopButton
    {
        [SerializeField] private AssetReferenceT<GameObject> skin = null;
        /// <summary>
        /// Price in FishOil, 100 unless set in the inspector.
        /// </summary>
        [SerializeField] private int cost = 100;
        [SerializeField] private FishShopButtonState[] buttonVisualState = default;
        [SerializeField] private TextMeshProUGUI costText = null;
        [SerializeField] private Color selectColor;
        [SerializeField] private Color deSelectColor;
        [SerializeField] private Image checkMark = null;

        private FishShopScreen _fishShopScreen;
        private Player _player;
        private SkinSave _skinSave;
        private ResourceSave _resourceSave;
        private const ResourceType costType = ResourceType.FishOil;

        public void Initialize(Player player, FishShopScreen fishShopScreen)
        {
            _skinSave = SaveManager.I.Skins;
            _resourceSave = SaveManager.I.Resources;
            _player = player;
            _fishShopScreen = fishShopScreen;
            // Resets the highlight each time the shop screen opens.
            fishShopScreen.OnOpened.AddListener(DeselectVisual);
            SetVisual();

            bool hasSkin = _skinSave.SkinUnlocked(skin.AssetGUID);
            foreach (FishShopButtonState state in buttonVisualState)
                state.SetDefault(hasSkin);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            // Routes a pointer press through the selection controller, so selection goes through
            // the same path as navigation.
            _player.Controls.SelectionController.SetSelectedObject(this);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);

            bool hasSkin = _skinSave.SkinUnlocked(skin.AssetGUID);
            foreach (FishShopButtonState state in buttonVisualState)
                state.SetSelected(hasSkin);

            costText.color = selectColor;
            // Hands the skin and its cost to the screen, which draws the preview and either the
            // unlock prompt or the progress bar.
            _fishShopScreen.SelectedCharacterSkin(this, skin, cost);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);

            costText.color = deSelectColor;
            bool hasSkin = _skinSave.SkinUnlocked(skin.AssetGUID);
            foreach (FishShopButtonState state in buttonVisualState)
                state.SetDefault(hasSkin);
        }

        private void SetVisual()
        {
            bool hasSkin = _skinSave.SkinUnlocked(skin.AssetGUID);
            // An owned skin hides the price and shows the check mark.
            costText.enabled = !hasSkin;
            checkMark.enabled = hasSkin;

            if(!hasSkin)
            {
                // The price is shown first without an icon; the asynchronous callback then appends
                // the FishOil sprite tag.
                costText.text = MathExt.GetNumberWithSuffix(cost) ?? "";
                if (!AssetManager.I.Assets.GetResourceUIData(costType, out ResourceUIData data))
                    return;

                AssetManager.LoadSpriteAsset($"SpriteAssets/LevelResources/{data.SpriteAsset}Overlay.asset", ()=>
                {
                    costText.text = MathExt.GetNumberWithSuffix(cost) + $"<sprite=\"{data.SpriteAsset}Overlay\" index=0>";
                });
            }
        }

        private void DeselectVisual()
        {
            costText.color = deSelectColor;
            bool hasSkin = _skinSave.SkinUnlocked(skin.AssetGUID);
            foreach (FishShopButtonState state in buttonVisualState)
                state.SetDefault(hasSkin);
        }

        public override void Buy()
        {
            // An already unlocked skin is never bought again.
            if (_skinSave.SkinUnlocked(skin.AssetGUID))
                return;

            GameUI.I.ResourcePanel.Refresh(costType);

            // A total below cost opens the screen's not-enough popup and stops the purchase.
            if (_resourceSave.GetTotal(costType) < cost)
            {
                _fishShopScreen.NotEnoughResourceInfo();
                return;
            }

            GameUI.I.ResourcePanel.Refresh(costType);

            _skinSave.UnlockSkin(skin.AssetGUID);
            _player.User.TryGetTarget(out InputManagement.InputUser user);
            // The skin is stored on the input user right away; the prefab is then loaded and
            // applied to the player asynchronously.
            user.SetSkin(skin);

            AssetManager.LoadAsset<PawnSkin>(skin, (PawnSkin prefab) =>
            {
                _player.SetSkin(prefab);
            });

            // The screen is redrawn with ownership now true, so it shows unlocked, and then the
            // Ready animation plays.
            _fishShopScreen.SelectedCharacterSkin(this, skin, cost);
            _fishShopScreen.SkinBought();
            SetVisual();

            bool hasSkin = _skinSave.SkinUnlocked(skin.AssetGUID);
            foreach (FishShopButtonState state in buttonVisualState)
                state.SetSelected(hasSkin);

        }

        public override void Select()
        {
            // Skips when Initialize has not run or the event system is already selecting, so
            // selection is not re-entered.
            if (_player == null || _player.Controls.SelectionController.MultiplayerEventSystem.alreadySelecting)
                return;

            _player.Controls.SelectionController.SetSelectedObject(this);
        }
    }
}
