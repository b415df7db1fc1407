/*
 * Drives the upgrade panel of an armor refinery. The title comes from the refinery's first armor
 * type, the current tier's resource requirements are listed in available or unavailable colors,
 * and the health bonus of the tier's first product is shown. Setup binds the panel to a Refinery
 * and subscribes UpdateAll to resource and armor refresh events, and Close removes those listeners
 * before the inherited close runs. Pressing refine spends one batch, closes the screen, and polls
 * the refinery queue to refresh or close when the upgrade finishes.
 */
using System;
using System.Collections;
using System.Linq;
using Pawns;
using Pawns.Attributes;
using UnityEngine;
using UnityEngine.Events;
using I2.Loc;
using TMPro;

namespace UI.PerPlayerUI
{
    public class RefineryArmorScreen : RefineryScreen
    {
        /// <summary>
        /// Only the first element of statTexts and statValueTexts is ever filled, as the health
        /// row.
        /// </summary>
        [SerializeField] private Localize[] statTexts;
        [SerializeField] private TextMeshProUGUI[] statValueTexts;
        [SerializeField] protected InfoPopup refineQueueInfo;
        
        public override void Open(bool animate = true)
        {
            base.Open(animate);
            
            // A queue notice left over from an earlier press is cleared every time the screen
            // opens.
            refineQueueInfo.Clear();
        }

        public void Setup(Refinery refinery)
        {
            this.refinery = refinery;

            // Only the first armor type names the title. If there is none, FirstOrDefault gives
            // that type's default value.
            var armorType = refinery.Data.ArmorTypes.FirstOrDefault();
            var prefixString = LocalizationManager.GetTranslationOrDefault("upgrade");
            title.TermPrefix = prefixString + " ";
            title.SetTerm($"{armorType}");
            
            // Every row is hidden before UpdateAll refills the requirement texts, so a row that is
            // not refilled stays hidden.
            foreach (var requirementElement in requirementElements)
            {
                requirementElement.gameObject.SetActive(false);
            }
            
            UpdateAll();

            // The listeners are added after UpdateAll so they match the current tier's requirement
            // types. A change to any of those resources, or to a produced armor, reruns the whole
            // refresh.
            foreach (var resourceInfo in requirements)
            {
                EventManager.Events.RefreshResources[(int)resourceInfo.Type].AddListener(UpdateAll);   
            }
            
            foreach (var armor in refinery.Data.ArmorTypes)
            {
                EventManager.Events.RefreshArmors[(int)armor].AddListener(UpdateAll);
            }
        }

        public override void Close(bool animate = true)
        {
            // Removal goes by the requirements array as it is at close time. This matches the
            // listeners added in Setup only while the requirement types are the same as they were
            // then.
            foreach (var resourceInfo in requirements)
            {
                EventManager.Events.RefreshResources[(int)resourceInfo.Type].RemoveListener(UpdateAll);   
            }
            
            foreach (var armor in refinery.Data.ArmorTypes)
            {
                EventManager.Events.RefreshArmors[(int)armor].RemoveListener(UpdateAll);
            }
            
            base.Close();
        }

        public override void RefineButton()
        {
            if (!resourcesAvailable)
            {
                notEnoughResources.Show();
                return;
            }

            // Only one armor refine may be queued. While one is pending, refineQueueInfo is shown
            // instead.
            if (refinery.Core.AmountQueued > 0)
            {
                refineQueueInfo.Show();
                return;
            }
            
            SoundManager.I.ThrowResource(false);
            
            // Spends one batch of the current requirements on behalf of this player.
            refinery.Core.Refine(Player, requirements, 1, 1);
            StartCoroutine(WaitTillRefined());
            Close(true);
        }

        /// <summary>
        /// Polls once per frame until the queue is empty. At the top tier the screen closes;
        /// otherwise it reloads the tier, requirements and colors for the next upgrade.
        /// </summary>
        private IEnumerator WaitTillRefined()
        {
            while (refinery.Core.AmountQueued > 0) yield return null;
            if (refinery.MaxTierReached())
            {
                Close(true);
                yield break;
            }
            UpdateProducts();
            UpdateRequirements();
            UpdateDynamicAmount();
        }
        
        private void UpdateProducts()
        {
            currentTier = SaveManager.I.Game.GetRefineryTierSaveData(refinery.Data.RefineryType).TierCurrent;
            products = refinery.Data.GetProducts(currentTier);
        }
        
        private void UpdateRequirements()
        {
            // Only the first requirement set of the current tier is used. resourcesAvailable is
            // true when no resource is short, so needing 5 of a type while owning 3 makes it
            // false.
            requirements = refinery.Data.GetRequirementsCurrent()[0].resources;

            var requirementNotMet = requirements.Where(resourceInfo => SaveManager.I.Resources.GetResourceAmount(resourceInfo.Type) < resourceInfo.Amount);
            resourcesAvailable = !requirementNotMet.Any();
            
            // The product data arrives through a callback, so the icon, stat row and requirement
            // texts may be set after this method returns. Only products[0] is shown.
            AssetData.GetProductData(products[0].productKey, AssetData.GetType(products[0].productKey), productData =>
            {
                productData.GetSprite(sprite =>
                {
                    refineryIcon.sprite = sprite;
                });

                var armorData = productData.ArmorData;
                if (armorData)
                {
                    // The armor data is set up at level 0 before its health modifier is read, and
                    // the minimum of that modifier's range is shown.
                    armorData.Setup(0);
                    var healthBuff = armorData.GetAttributeModifier(AttributeModifierType.Health).Value.min;
                    SetStatText(healthBuff);
                }
                else
                {
                    statTexts[0].gameObject.SetActive(false);
                }
                
                // Each row is colored by its own resource, unlike resourcesAvailable, which covers
                // all of them together.
                for (var i = 0; i < requirements.Length; i++)
                {
                    var requirement = requirements[i];
                    var amountText = requirement.Amount.FormatNumber(RoundingType.Up);
                    var playerHasEnough = SaveManager.I.Resources.GetResourceAmount(requirement.Type) >= requirement.Amount;
                    SetRequirementText(requirement, amountText, i, playerHasEnough ? AvailableColor : UnavailableColor);
                }
            });
        }

        private void UpdateDynamicAmount()
        {
            if (requirements.IsNullOrEmpty())
            {
                return;
            }
            
            // When everything is affordable, every row uses AvailableColor without reading the
            // save again. Otherwise each row is checked on its own.
            if (resourcesAvailable)
            {
                for (var i = 0; i < requirements.Length; i++)
                {
                    var requirement = requirements[i];
                    var amountText = requirement.Amount.FormatNumber(RoundingType.Up);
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
        
        private void SetStatText(float healthBuff)
        {
            // Only a positive bonus shows the row; zero or less hides it.
            if (healthBuff > 0f)
            {
                statValueTexts[0].text = $"{healthBuff.FormatNumber(RoundingType.Down)}";
                statTexts[0].SetTerm("Health");
                statTexts[0].gameObject.SetActive(true);
            }
            else
            {
                statTexts[0].gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// The order matters: requirements read products[0] and the tier, so those are refreshed
        /// first.
        /// </summary>
        private void UpdateAll()
        {
            UpdateProducts();
            UpdateRequirements();
            UpdateDynamicAmount();
        }
    }
}
