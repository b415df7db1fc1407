/*
 * Drives a refinery screen titled by the "craft a raft" term. It lists the current tier's resource
 * requirements and crafts one batch when the player can afford it. Setup binds the Refinery, hides
 * the requirement rows, refreshes, and subscribes UpdateAll to the refresh event of each required
 * resource. Close removes those listeners before the inherited close runs, and UpdateAll refreshes
 * the tier and products, then affordability, then the colored requirement texts.
 */
using System.Linq;
using I2.Loc;
using Pawns;
using Pawns.Attributes;
using UnityEngine;
using UnityEngine.Events;
using TMPro;

namespace UI.PerPlayerUI
{
    public class RefineryMountableScreen : RefineryScreen
    {
        public void Setup(Refinery refinery)
        {
            this.refinery = refinery;

            title.SetTerm("craft a raft");
            
            // Rows are hidden before the refresh, so a row that is not refilled stays hidden.
            foreach (var requirementElement in requirementElements)
            {
                requirementElement.gameObject.SetActive(false);
            }
            
            UpdateAll();

            // The subscriptions follow the requirement types found by UpdateAll, which is why
            // UpdateAll runs first.
            foreach (var resourceInfo in requirements)
            {
                EventManager.Events.RefreshResources[(int)resourceInfo.Type].AddListener(UpdateAll);   
            }
        }

        public override void Close(bool animate = true)
        {
            // Removal goes by the requirements array as it is now, so it matches Setup only while
            // the requirement types are unchanged.
            foreach (var resourceInfo in requirements)
            {
                EventManager.Events.RefreshResources[(int)resourceInfo.Type].RemoveListener(UpdateAll);   
            }
            
            base.Close();
        }

        /// <summary>
        /// There is no queue check here, so a press with enough resources always refines one batch
        /// and closes the screen.
        /// </summary>
        public override void RefineButton()
        {
            if (!resourcesAvailable)
            {
                notEnoughResources.Show();
                return;
            }
            
            SoundManager.I.ThrowResource(false);
            
            refinery.Core.Refine(Player, requirements, 1, 1);
            Close(true);
        }
        
        private void UpdateProducts()
        {
            // Reads the saved tier for this refinery type and the products it makes at that tier.
            currentTier = SaveManager.I.Game.GetRefineryTierSaveData(refinery.Data.RefineryType).TierCurrent;
            products = refinery.Data.GetProducts(currentTier);
        }
        
        private void UpdateRequirements()
        {
            // The screen counts as affordable only when no resource in the first requirement set
            // is short.
            requirements = refinery.Data.GetRequirementsCurrent()[0].resources;
            
            var requirementNotMet = requirements.Where(resourceInfo => SaveManager.I.Resources.GetResourceAmount(resourceInfo.Type) < resourceInfo.Amount);
            resourcesAvailable = !requirementNotMet.Any();
        }

        private void UpdateDynamicAmount()
        {
            if (requirements.IsNullOrEmpty())
            {
                return;
            }
            
            // When all resources are affordable, every row is green-listed with AvailableColor.
            // Otherwise each row is compared with the player's own amount of that resource.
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
        
        private void UpdateAll()
        {
            UpdateProducts();
            UpdateRequirements();
            UpdateDynamicAmount();
        }
    }
}
