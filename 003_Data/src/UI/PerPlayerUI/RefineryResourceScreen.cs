/*
 * Drives a refinery screen where the player uses a slider to choose how many batches of a resource
 * to refine. Setup binds the Refinery, titles the screen after its type, and loads the product's
 * TMP sprite asset. UpdateAll reads the tier's product, works out how many batches the player's
 * resources cover, and enables the slider up to that number. The slider value becomes a batch
 * count that scales both the reward and the listed costs, and RefineButton spends that many
 * batches; resource refresh events rerun UpdateAll, and Close removes those listeners and disables
 * the slider.
 */
using System.Linq;
using I2.Loc;
using InputManagement;
using Pawns;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using static UnityEngine.Animator;

namespace UI.PerPlayerUI
{
    public class RefineryResourceScreen : RefineryScreen
    {
        /// <summary>
        /// Hash of the Animator bool that fxAnimator uses to show whether the refinery is currently
        /// active.
        /// </summary>
        private static readonly int Run = StringToHash("Run");
        
        [SerializeField] private Localize rewardTitleText;
        [SerializeField] private TextMeshProUGUI rewardAmountText;
        [SerializeField] private CustomSlider slider;
        [SerializeField] private TextMeshProUGUI leftSliderControlText;
        [SerializeField] private TextMeshProUGUI rightSliderControlText;
        [SerializeField] private Animator fxAnimator;
        /// <summary>
        /// Upper bound of the slider, in batches. It is 1 when any resource covers one batch or
        /// less.
        /// </summary>
        private int _maximumProducts = 1;
        private ProductInfo _product;
        /// <summary>
        /// The batch count chosen on the slider, between 1 and _maximumProducts.
        /// </summary>
        private int _dynamicAmount;
        private string _productSpriteAsset;

        public override void Initialize(Player player)
        {
            base.Initialize(player);
            
            // The slider listener is added once here rather than on every open, so opening again
            // does not stack calls.
            slider.onValueChanged.AddListener(OnSliderValueChanged);
        }

        public override void Open(bool animate = true)
        {
            // Returning before base.Open keeps the animator and listener setup below from running
            // twice on a screen that is already open.
            if (Opened)
            {
                return;
            }
            
            base.Open(animate);
            
            fxAnimator.SetBool(Run, refinery.Core.RefineryActive);
            
            // Without a live input user, both the control glyphs and the resource listeners are
            // skipped for this open.
            if (!Player.User.TryGetTarget(out var inputUser))
            {
                return;
            }
            
            // Shoulder-button glyphs for this player's device label the slider's left and right
            // controls.
            leftSliderControlText.text = InputSpriteHandler.GetSpriteString(inputUser, "LeftShoulder");
            rightSliderControlText.text = InputSpriteHandler.GetSpriteString(inputUser, "RightShoulder");

            foreach (var resourceInfo in requirements)
            {
                EventManager.Events.RefreshResources[(int)resourceInfo.Type].AddListener(UpdateAll);   
            }
        }

        public override void Close(bool animate = true)
        {
            foreach (var resourceInfo in requirements)
            {
                EventManager.Events.RefreshResources[(int)resourceInfo.Type].RemoveListener(UpdateAll);   
            }
            
            base.Close(animate);
            
            slider.Disable();
        }

        public void Setup(Refinery refinery)
        {
            this.refinery = refinery;

            // The title is the translated "refinery" prefix followed by a term under Resources/
            // named after the refinery type.
            var prefixString = LocalizationManager.GetTranslationOrDefault("refinery");
            title.TermPrefix = prefixString + " ";
            title.SetTerm($"Resources/{refinery.Data.RefineryType}");
            
            foreach (var requirementElement in requirementElements)
            {
                requirementElement.gameObject.SetActive(false);
            }
            
            UpdateAll();

            foreach (var resourceInfo in requirements)
            {
                EventManager.Events.RefreshResources[(int)resourceInfo.Type].AddListener(UpdateAll);   
            }

            // The sprite asset name goes into the reward text's TMP sprite tag, so the amount is
            // redrawn once it loads. A tier with no products has none to load.
            if (_product == null) return;
            AssetData.GetProductData(_product.productKey, "LevelResources", productData =>
            {
                productData.GetSpriteAssetOverlay(sprite =>
                {
                    _productSpriteAsset = sprite.name;
                    
                    UpdateDynamicAmount();
                });
            });
        }

        public override void RefineButton()
        {
            if (!resourcesAvailable)
            {
                notEnoughResources.Show();
                return;
            }
            
            SoundManager.I.ThrowResource(false);
            
            // Refines _dynamicAmount batches, so a slider set to 3 spends three times each
            // requirement. The run animation and the costs are refreshed straight away, before the
            // screen closes.
            refinery.Core.Refine(Player, requirements, _dynamicAmount, 1);
            fxAnimator.SetBool(Run, refinery.Core.RefineryActive);
            UpdateRequirements();
            UpdateDynamicAmount();
            
            Close(true);
        }
        
        private void UpdateProducts()
        {
            currentTier = SaveManager.I.Game.GetRefineryTierSaveData(refinery.Data.RefineryType).TierCurrent;
            products = refinery.Data.GetProducts(currentTier);

            // With no product, _product becomes null, and the reward text is left as it is.
            if (products.IsNullOrEmpty())
            {
                _product = null;
                return;
            }
            
            // Only the first product is shown and priced.
            _product = products[0];
            
            // The reward title and icon are filled in by the callback once the product data loads.
            AssetData.GetProductData(_product.productKey, AssetData.GetType(_product.productKey), productData =>
            {
                rewardTitleText.SetTerm($"Resources/{productData.ResourceData.Type}");
                
                productData.GetSprite(sprite =>
                {
                    refineryIcon.sprite = sprite;
                });
            });
        }
        
        private void UpdateRequirements()
        {
            requirements = refinery.Data.GetRequirementsCurrent()[0].resources;
            
            // Affordable means no resource in the first requirement set is short.
            var requirementNotMet = requirements.Where(resourceInfo => SaveManager.I.Resources.GetResourceAmount(resourceInfo.Type) < resourceInfo.Amount).ToList();
            resourcesAvailable = requirementNotMet.Count == 0;
            
            // Starts at int.MaxValue and keeps the smallest whole number of batches any resource
            // covers. Owning 10 of a resource that costs 3 gives 3, and owning 7 of one that costs
            // 2 also gives 3, so the cap is 3.
            _maximumProducts = int.MaxValue;
            
            foreach (var requirement in requirements)
            {
                var amountForRequirement = Mathf.FloorToInt(SaveManager.I.Resources.GetResourceAmount(requirement.Type) / (float)requirement.Amount);
                // A resource that covers at most one batch forces the cap to 1 and ends the
                // search. For example, owning 4 of a cost of 3 gives 1.
                if (amountForRequirement > 1)
                {
                    if (amountForRequirement <= _maximumProducts)
                    {
                        _maximumProducts = amountForRequirement;
                    }
                }
                else
                {
                    _maximumProducts = 1;
                    break;
                }
            }

            // The slider is enabled only when at least one batch is affordable, with this player's
            // controls and _maximumProducts as its range.
            if (resourcesAvailable)
            {
                slider.EnableIncremental(Player.Controls, _maximumProducts);
            }
            else
            {
                slider.Disable();
            }
        }
        
        private void UpdateDynamicAmount()
        {
            // Mathf.Lerp clamps the slider value to 0..1, and RoundToInt rounds halves to the even
            // number. A cap of 5 at 0.5 gives 3, and a cap of 4 at 0.5 gives 2.5, which rounds to
            // 2.
            _dynamicAmount = Mathf.RoundToInt(Mathf.Lerp(1, _maximumProducts, slider.value));
            if (_product != null)
            {
                // The reward line shows the product sprite named by _productSpriteAsset and the
                // product amount times the batch count. ForceMeshUpdate rebuilds the text mesh at
                // once so the new text applies this frame.
                rewardAmountText.text = $"<sprite=\"{_productSpriteAsset}\" index=0> " + (_product.amount * _dynamicAmount).FormatNumber(RoundingType.Down);
                rewardAmountText.ForceMeshUpdate();
            }
            
            if (requirements.IsNullOrEmpty())
            {
                return;
            }
            
            // When affordable, costs are shown multiplied by the batch count. When not,
            // single-batch costs are shown, with each short resource in UnavailableColor.
            if (resourcesAvailable)
            {
                for (var i = 0; i < requirements.Length; i++)
                {
                    var requirement = requirements[i];
                    var amountText = (requirement.Amount * _dynamicAmount).FormatNumber(RoundingType.Up);
                    SetRequirementText(requirement, amountText, i, AvailableColor);
                }
            }
            else
            {
                for (var i = 0; i < requirements.Length; i++)
                {
                    var requirement = requirements[i];
                    var amountText = requirement.Amount.FormatNumber(RoundingType.Up);
                    var color = SaveManager.I.Resources.GetResourceAmount(requirement.Type) < requirement.Amount ? UnavailableColor : AvailableColor;
                    SetRequirementText(requirement, amountText, i, color);
                }
            }
        }

        private void OnSliderValueChanged(float value)
        {
            // A slider move recomputes only the batch count and the texts, not the cap.
            UpdateDynamicAmount();
        }
        
        private void UpdateAll()
        {
            UpdateProducts();
            UpdateRequirements();
            UpdateDynamicAmount();
        }
    }
}
