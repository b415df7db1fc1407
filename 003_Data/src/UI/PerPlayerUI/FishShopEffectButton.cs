/*
 * Shop button that sells one effect to one player for fish oil. Initialize must run first: it
 * caches the player, their effects and the resource save, and requests the effect's UI entity,
 * which fills in the icon and the entity passed to the screen only when its callback arrives.
 * Selecting or deselecting repaints every visual state according to whether the player already
 * holds the effect. Buy checks the balance, fetches the effect entity, deducts the cost, applies
 * the effect and spawns an icon particle tied to the player's buff slot.
 */
using System.Collections;
using Data.Repositories.EffectRepository;
using Data.Repositories.EffectRepository.Effects;
using Data.Repositories.EffectRepository.Effects.Entities;
using Data.Repositories.EffectRepository.Effects.Records;
using Data.Repositories.EffectUIRepository;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.PerPlayerUI
{
    public class FishShopEffectButton : FishShopButton
    {
        [SerializeField] private EffectRecord effect;
        /// <summary>
        /// Price in fish oil; shown in costText and compared against the saved balance in Buy.
        /// </summary>
        [SerializeField] private int cost = 100;
        [SerializeField] private TextMeshProUGUI costText;
        [SerializeField] private Image icon;
        [SerializeField] private FishShopButtonState[] buttonVisualState;
        [SerializeField] private Color selectColor;
        [SerializeField] private Color deSelectColor;

        private Player _player;
        private FishShopScreen _fishShopScreen;
        private IEffectUIEntity _effectUIEntity;
        private ResourceSave _resourceSave;
        private PawnEffects _playerEffects;

        private const ResourceType costType = ResourceType.FishOil;

        public void Initialize(Player player, FishShopScreen fishShopScreen)
        {
            _player = player;
            _playerEffects = player.Effects;
            _fishShopScreen = fishShopScreen;
            _resourceSave = SaveManager.I.Resources;

            // The icon and _effectUIEntity are set only when OnRepositoryGet runs, not here.
            AssetManager.I.Assets.EffectUIRepository.Get(effect.Id, OnRepositoryGet);
                
            // Final cost text
            costText.text = $"{cost}";
            // The plain number set above stays as the label if no resource UI data exists or the
            // sprite asset never loads; the sprite tag is appended only after loading.
            if (!AssetManager.I.Assets.GetResourceUIData(costType, out var data))
                return;
            
            AssetManager.LoadSpriteAsset($"SpriteAssets/LevelResources/{data.SpriteAsset}Overlay.asset", () =>
            {
                // TextMeshPro sprite tag that names the loaded overlay sprite asset and uses its
                // sprite at index 0.
                costText.text = $"{cost}<sprite=\"{data.SpriteAsset}Overlay\" index=0>";
            });
        }

        private void OnRepositoryGet(IEffectUIEntity effectUIEntity)
        {
            _effectUIEntity = effectUIEntity;
            // A null entity clears the icon and leaves _effectUIEntity null, which is what
            // SelectedEffect then receives.
            if (effectUIEntity == null)
            {
                icon.sprite = null;
                return;
            }
            effectUIEntity.GetSprite(sprite => icon.sprite = sprite);
        }
        
        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            
            // The ownership flag lets each visual state draw a bought effect differently from an
            // unbought one, both here and in DeselectVisual.
            bool alreadyBought = _playerEffects.HasSpecificEffect(effect.Id);
            foreach (var visualState in buttonVisualState)
                visualState.SetSelected(alreadyBought);
            costText.color = selectColor;

            _fishShopScreen.SelectedEffect(this, _effectUIEntity, cost);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            // Pointer presses skip the base handler and select this button through the player's
            // own selection controller.
            _player.Controls.SelectionController.SetSelectedObject(this);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            DeselectVisual();
        }

        public void DeselectVisual()
        {
            costText.color = deSelectColor;
            
            bool alreadyBought = _playerEffects.HasSpecificEffect(effect.Id);
            foreach (var visualState in buttonVisualState)
                visualState.SetDefault(alreadyBought);
        }

        public override void Buy()
        {
            GameUI.I.ResourcePanel.Refresh(ResourceType.FishOil);
            // If not enough
            var resourceSave = _resourceSave;
            // Balance below cost, e.g. 80 oil against a cost of 100, shows the not-enough message
            // and nothing is fetched or deducted.
            if (resourceSave.GetResourceAmount(ResourceType.FishOil) < cost)
            {
                _fishShopScreen.NotEnoughResourceInfo();
                return;
            }
            
            AssetManager.I.Assets.EffectRepository.Get(effect.Id, effectEntity =>
            {
               var target = _player.PlayerCanvas.PlayerBuffs.GetParticleTarget(effectEntity.Id);
               // Records whether the buff slot already held an effect before this purchase; used
               // for HideVisual below.
               bool wasActive = target.EffectSet;
               
               // Deduction happens inside the callback, so the cost is taken only once the effect
               // entity has been fetched.
               resourceSave.AddResource(ResourceType.FishOil, -cost);
               var context = new EffectApplicationContext { source = _player, saveContext = EffectSaveContext.FishingShop };
               _playerEffects.Add(effectEntity, context);
               bool alreadyBought = _playerEffects.HasSpecificEffect(effect.Id);
               foreach (var visualState in buttonVisualState)
                   visualState.SetSelected(alreadyBought);

               target.SetActive(true);
               target.SetEffect(effectEntity);
               // A slot that was empty stays visually hidden until the particle completes and
               // target.Show runs; a slot that was already set keeps showing.
               if (!wasActive) target.HideVisual();
               StartCoroutine(DestroyTimer());
               
               IEnumerator DestroyTimer()
               {
                   // Waits one frame before spawning the particle.
                   yield return null;

                   // Particle uses the button's icon sprite and the buff slot's RectTransform; the
                   // position below is this button's world position converted into the particle
                   // canvas, and target.Show runs on completion.
                   var particleSettings = new ParticleSettings(target.transform as RectTransform, icon.sprite, 0.4f, 0.4f, 0.25f, 30f, 6f, 0);
                   var targetPos = CanvasExt.WorldToCanvas(
                       ((RectTransform) transform).position,
                       _player.PlayerCanvas.PlayerUIParticle.Camera,
                       _player.PlayerCanvas.PlayerUIParticle.CanvasRect);
                   _player.PlayerCanvas.PlayerUIParticle.SpawnParticle(particleSettings, targetPos, () =>
                   {
                       target.Show();
                   });
               }
            });
        }

        public override void Select()
        {
            // Ignored before Initialize has set the player, or while the multiplayer event system
            // reports it is already selecting.
            if (_player == null || _player.Controls.SelectionController.MultiplayerEventSystem.alreadySelecting)
                return;
            _player.Controls.SelectionController.SetSelectedObject(this);
        }
    }
}
