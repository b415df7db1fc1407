/*
 * Trade screen where the player chooses how many times to run a refinery recipe with a slider, and
 * the requirement and reward amounts scale with that choice. Setup binds the refinery, hides the
 * rows, computes everything through UpdateAll and loads the product's overlay sprite name for the
 * reward text. UpdateRequirements finds the largest multiple the player can afford and sets the
 * slider's range. UpdateDynamicAmount turns the slider position into a count and redraws the text.
 * Open subscribes to resource refresh events for the current requirements, Close removes them, and
 * RefineButton refines the chosen count.
 */
using System.Linq;
using Data;
using I2.Loc;
using InputManagement;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;

namespace UI.PerPlayerUI
{
    public class RefineryTraderScreen : RefineryScreen
    {
        [SerializeField] private Localize rewardTitleText;
        [SerializeField] private TextMeshProUGUI rewardAmountText;
        [SerializeField] private CustomSlider slider;
        [SerializeField] private TextMeshProUGUI leftSliderControlText;
        [SerializeField] private TextMeshProUGUI rightSliderControlText;

        /// <summary>
        /// Highest affordable number of repeats across all requirements; it stays at least 1.
        /// </summary>
        private int _maximumProducts = 1;
        private ProductInfo _product;
        /// <summary>
        /// Count picked on the slider, between 1 and _maximumProducts, which RefineButton passes to
        /// the refinery.
        /// </summary>
        private int _dynamicAmount;
        /// <summary>
        /// Name of the reward overlay sprite; null until Setup's async load fills it in.
        /// </summary>
        private string _productSpriteAsset;

        public override void Initialize(Player player)
        {
            base.Initialize(player);
            // Added once here and not in Open, so repeated opens do not stack slider listeners.
            slider.onValueChanged.AddListener(OnSliderValueChanged);
        }

        public override void Open(bool animate = true)
        {
            if (Opened)
            {
                return;
            }
            
            base.Open(animate);

            // If the input user is gone, Open returns before writing the shoulder glyphs and
            // before subscribing, so resource changes will not refresh the screen.
            if (!Player.User.TryGetTarget(out InputUser user))
            {
                return;
            }

            leftSliderControlText.text = InputSpriteHandler.GetSpriteString(user, "LeftShoulder");
            rightSliderControlText.text = InputSpriteHandler.GetSpriteString(user, "RightShoulder");

            // Reads `requirements`, which Setup's UpdateAll fills, so Setup has to run before
            // Open.
            foreach (ResourceInfo resourceInfo in requirements)
            {
                EventManager.Events.RefreshResources[(int) resourceInfo.Type].AddListener(UpdateAll);
            }
        }

        public override void Close(bool animate = true)
        {
            foreach (ResourceInfo resourceInfo in requirements)
            {
                EventManager.Events.RefreshResources[(int) resourceInfo.Type].RemoveListener(UpdateAll);
            }

            base.Close();
            
            // Runs after base.Close, so the slider is turned off once the screen's other listeners
            // are released.
            slider.Disable();
        }

        public void Setup(Refinery refinery)
        {
            this.refinery = refinery;

            foreach (RequirementElement requirementElement in requirementElements)
            {
                requirementElement.gameObject.SetActive(false);
            }

            UpdateAll();

            // The reward text needs the product's overlay sprite name. This is loaded
            // asynchronously and the amount is redrawn when it arrives. A tier with no products
            // has none to load.
            if (_product == null) return;
            // Once the overlay sprite arrives, the amount is redrawn so the reward text carries
            // the correct sprite name.
            AssetData.GetProductData(_product.productKey, "LevelResources", productData =>
                productData.GetSpriteAssetOverlay(
                    sprite => { _productSpriteAsset = sprite.name; UpdateDynamicAmount(); }));
        }

        public override void RefineButton()
        {
            if (!resourcesAvailable)
            {
                notEnoughResources.Show();
                return;
            }

            SoundManager.I.ThrowResource(false);
            // Refines `_dynamicAmount` repeats at once; the requirements are then recomputed from
            // the reduced holdings before the screen closes.
            refinery.Core.Refine(Player, requirements, _dynamicAmount, 1);
            
            UpdateRequirements();
            UpdateDynamicAmount();
            
            Close();
        }

        private void UpdateProducts()
        {
            GameSave.RefineryTiersSaveData refineryTier = SaveManager.I.Game.GetRefineryTierSaveData(refinery.Data.RefineryType);
            currentTier = refineryTier.TierCurrent;
            products = refinery.Data.GetProducts(currentTier);

            if (products.IsNullOrEmpty())
            {
                _product = null;
                return;
            }

            // Only the first product is used as the reward.
            _product = products[0];

            AssetData.GetProductData(_product.productKey, AssetData.GetType(_product.productKey),
                productData => productData.GetSprite(sprite => refineryIcon.sprite = sprite));
        }

        private void UpdateRequirements()
        {
            requirements = refinery.Data.GetRequirementsCurrent()[0].resources;
            var resourceCheckEnumerable = requirements
                .Where(resourceInfo => SaveManager.I.Resources.GetResourceAmount(resourceInfo.Type) < resourceInfo.Amount)
                .ToList();
            resourcesAvailable = resourceCheckEnumerable.Count == 0;

            // Starts at int.MaxValue and drops to the smallest multiple among the requirements.
            // With no requirements the loop never runs and the cap stays at int.MaxValue.
            _maximumProducts = int.MaxValue;
            
            foreach (ResourceInfo requirement in requirements)
            {
                // Whole number of times this requirement is covered. For example, 10 held against
                // 3 needed gives floor(3.33) = 3, and 7 held against 2 needed also gives 3.
                int multiple = Mathf.FloorToInt(SaveManager.I.Resources.GetResourceAmount(requirement.Type) /
                                                (float)requirement.Amount);

                // Any requirement covered only once or not at all pins the cap to 1 and stops the
                // loop. For example, 5 held against 3 needed gives 1, so the cap is 1.
                if (multiple > 1)
                {
                    if (multiple <= _maximumProducts)
                    {
                        _maximumProducts = multiple;
                    }
                }
                else
                {
                    _maximumProducts = 1;
                    break;
                }
            }

            if (resourcesAvailable)
            {
                // The slider gets its maximum only when everything is affordable; otherwise it is
                // disabled and the count falls back to 1.
                slider.EnableIncremental(Player.Controls, _maximumProducts);
            }
            else
            {
                slider.Disable();
            }
        }

        private void UpdateDynamicAmount()
        {
            // Mathf.Lerp clamps the slider value to 0..1, so 0 gives 1 and 1 gives the cap. With a
            // cap of 3 and a value of 0.5, the lerp gives 2, which rounds to 2.
            _dynamicAmount = Mathf.RoundToInt(Mathf.Lerp(1, _maximumProducts, slider.value));
            
            if (_product != null)
            {
                // Reward is the product amount times the chosen count, rounded down. A null sprite
                // name leaves the sprite tag empty until Setup's load redraws it.
                rewardAmountText.text =
                    $"<sprite=\"{_productSpriteAsset}\" index=0> {(_product.amount * _dynamicAmount).FormatNumber(RoundingType.Down)}";
                // Rebuilds the TextMeshPro mesh at once, so the new amount shows in the same
                // frame.
                rewardAmountText.ForceMeshUpdate();

                AssetData.GetProductData(_product.productKey, AssetData.GetType(_product.productKey),
                    productData => rewardTitleText.SetTerm($"Resources/{productData.ResourceData.Type}"));
            }
            
            if (requirements.IsNullOrEmpty())
            {
                return;
            }

            // When everything is affordable, each row shows its amount times the chosen count.
            // Otherwise the rows show single amounts, coloured by whether that one resource is
            // covered.
            if (resourcesAvailable)
            {
                for (var index = 0; index < requirements.Length; index++)
                {
                    ResourceInfo requirement = requirements[index];
                    string dynamicAmount = (requirement.Amount * _dynamicAmount).FormatNumber(RoundingType.Up);
                    SetRequirementText(requirement, dynamicAmount, index, AvailableColor);
                }
            }
            else
            {
                for (var index = 0; index < requirements.Length; index++)
                {
                    ResourceInfo requirement = requirements[index];
                    string dynamicAmount = requirement.Amount.FormatNumber(RoundingType.Up);
                    string color = SaveManager.I.Resources.GetResourceAmount(requirement.Type) < 
                        requirement.Amount ? UnavailableColor : AvailableColor;
                    SetRequirementText(requirement, dynamicAmount, index, color);
                }
            }
        }

        private void OnSliderValueChanged(float value)
        {
            UpdateDynamicAmount();
        }

        /// <summary>
        /// Same order as in RefineryToolScreen: products, then requirements and slider range, then
        /// the displayed amounts.
        /// </summary>
        private void UpdateAll()
        {
            UpdateProducts();
            UpdateRequirements();
            UpdateDynamicAmount();
        }
    }
}
