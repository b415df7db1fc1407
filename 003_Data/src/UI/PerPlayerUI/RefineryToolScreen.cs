/*
 * Upgrade screen for a tool refinery, where the player pays the current tier's resources to refine
 * a single unit. Setup binds the refinery, sets the title, hides every requirement row, computes
 * state through UpdateAll and then subscribes UpdateAll to resource and tool refresh events.
 * RefineButton starts the refine and closes the screen, while a coroutine waits for the refinery
 * queue to drain before it refreshes the view or closes at the top tier. UpdateAll always runs
 * products, then requirements, then row amounts, because each step reads fields the one before it
 * set.
 */
using System.Collections;
using System.Linq;
using Data;
using I2.Loc;
using Pawns.Attributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.PerPlayerUI
{
    public class RefineryToolScreen : RefineryScreen
    {
        [SerializeField] private Localize[] statTexts;
        [SerializeField] private TextMeshProUGUI[] statValueTexts;
        /// <summary>
        /// Shown when the refinery already has work queued, which blocks a new refine.
        /// </summary>
        [SerializeField] protected InfoPopup refineQueueInfo;

        public override void Open(bool animate = true)
        {
            base.Open(animate);

            refineQueueInfo.Clear();
        }

        public void Setup(Refinery refinery)
        {
            this.refinery = refinery;
            
            // The localized word "upgrade" plus a space becomes the title's term prefix, so the
            // title reads as that word followed by the translated tool type.
            string translatedUpgrade = LocalizationManager.GetTranslationOrDefault("upgrade");
            title.TermPrefix = translatedUpgrade + " ";
            title.SetTerm($"{refinery.Data.ToolType}");

            foreach (RequirementElement requirementElement in requirementElements)
            {
                requirementElement.gameObject.SetActive(false);
            }
            
            // Must run before the subscription loop below, which iterates `requirements`, and that
            // field is only filled inside UpdateAll.
            UpdateAll();

            foreach (ResourceInfo resourceInfo in requirements)
            {
                // Event arrays are indexed by the enum value cast to int, one event per resource
                // type.
                EventManager.Events.RefreshResources[(int) resourceInfo.Type].AddListener(UpdateAll);
            }
            
            EventManager.Events.RefreshTools[(int) refinery.Data.ToolType].AddListener(UpdateAll);
        }

        public override void Close(bool animate = true)
        {
            // Unsubscribes using the current `requirements`, which WaitTillRefined may have
            // replaced since Setup subscribed.
            foreach (ResourceInfo resourceInfo in requirements)
            {
                EventManager.Events.RefreshResources[(int) resourceInfo.Type].RemoveListener(UpdateAll);
            }
            
            EventManager.Events.RefreshTools[(int) refinery.Data.ToolType].RemoveListener(UpdateAll);

            base.Close();
        }
        
        /// <summary>
        /// Checks run in order: a shortfall shows the not-enough popup, and then a non-empty queue
        /// shows the queue popup. Only with both checks passed does it refine a single unit.
        /// </summary>
        public override void RefineButton()
        {
            if (!resourcesAvailable)
            {
                notEnoughResources.Show();
                return;
            }

            if (refinery.Core.AmountQueued > 0)
            {
                refineQueueInfo.Show();
                return;
            }
            
            SoundManager.I.ThrowResource(false);
            // Always passes 1 and 1; the tool screen refines one unit at a time and never scales
            // the requirements.
            refinery.Core.Refine(Player, requirements, 1, 1);
            
            // Started before Close, so it runs on this component after the screen has closed.
            StartCoroutine(WaitTillRefined());
            
            Close();
        }

        private IEnumerator WaitTillRefined()
        {
            // Polls once per frame until the refinery's queue is empty.
            while (refinery.Core.AmountQueued > 0)
            {
                yield return null;
            }

            // At the top tier there is no next upgrade to show, so it closes again instead of
            // refreshing.
            if (refinery.MaxTierReached())
            {
                Close();
                yield break;
            }
            
            UpdateProducts();
            UpdateRequirements();
            UpdateDynamicAmount();
        }

        private void UpdateProducts()
        {
            // The tier comes from the save data and not from the refinery, so the screen follows
            // whatever tier the save holds.
            GameSave.RefineryTiersSaveData refineryTier = SaveManager.I.Game.GetRefineryTierSaveData(refinery.Data.RefineryType);
            currentTier = refineryTier.TierCurrent;
            products = refinery.Data.GetProducts(currentTier);
        }

        private void UpdateRequirements()
        {
            // Only the first requirement set for the current tier is used.
            requirements = refinery.Data.GetRequirementsCurrent()[0].resources;
            var resourceCheckEnumerable = requirements.Where(resourceInfo =>
                SaveManager.I.Resources.GetResourceAmount(resourceInfo.Type) < resourceInfo.Amount);
            // Negated Any over the shortfalls: true when no requirement is short, which includes
            // an empty requirement list.
            resourcesAvailable = !resourceCheckEnumerable.Any();

            // Everything below runs in the product-data callback and reads the first product only.
            AssetData.GetProductData(products[0].productKey, AssetData.GetType(products[0].productKey), productData =>
            {
                productData.GetSprite(sprite => refineryIcon.sprite = sprite);
                
                ToolData toolData = productData.ToolData;
                if (toolData)
                {
                    // Stat slot 0 shows health and slot 1 shows damage under the term "Power".
                    // Each slot shows the modifier's minimum value and is hidden when that
                    // modifier is missing.
                    ToolAttributeModifier healthData =
                        toolData.GetAttributeModifier(AttributeModifierType.Health);
                    ToolAttributeModifier damageData =
                        toolData.GetAttributeModifier(AttributeModifierType.Damage);

                    if (healthData != null)
                    {
                        statValueTexts[0].text = healthData.Value.min.FormatNumber() ?? "";
                        statTexts[0].SetTerm("Health");
                        statTexts[0].gameObject.SetActive(true);
                    }
                    else
                    {
                        statTexts[0].gameObject.SetActive(false);
                    }

                    if (damageData != null)
                    {
                        statValueTexts[1].text = damageData.Value.min.FormatNumber() ?? "";
                        statTexts[1].SetTerm("Power");
                        statTexts[1].gameObject.SetActive(true);
                    }
                    else
                    {
                        statTexts[1].gameObject.SetActive(false);
                    }
                }
                else
                {
                    statTexts[0].gameObject.SetActive(false);
                    statTexts[1].gameObject.SetActive(false);
                }

                // Colours each row on its own: a row is green when that one resource is covered,
                // even if another is short.
                for (var index = 0; index < requirements.Length; index++)
                {
                    ResourceInfo requirement = requirements[index];
                    string requirementAmount = requirement.Amount.FormatNumber(RoundingType.Up);
                    bool resourcesAvailable =
                        SaveManager.I.Resources.GetResourceAmount(requirement.Type) >= requirement.Amount;
                    SetRequirementText(requirement, requirementAmount, index,
                        resourcesAvailable ? AvailableColor : UnavailableColor);
                }
            });
        }

        private void UpdateDynamicAmount()
        {
            // Returns when there are no requirements, leaving any rows as they are.
            if (requirements.IsNullOrEmpty())
            {
                return;
            }
            
            // Writes the rows again synchronously with the same unscaled amount. The rows in
            // UpdateRequirements are written only after the product data loads, so the same row
            // can be written twice.
            if (resourcesAvailable)
            {
                for (var index = 0; index < requirements.Length; index++)
                {
                    ResourceInfo requirement = requirements[index];
                    string dynamicAmount = requirement.Amount.FormatNumber(RoundingType.Up);
                    SetRequirementText(requirement, dynamicAmount, index, AvailableColor);
                }
            }
            else
            {
                for (var index = 0; index < requirements.Length; index++)
                {
                    ResourceInfo requirement = requirements[index];
                    string dynamicAmount = requirement.Amount.FormatNumber(RoundingType.Up);
                    string color = SaveManager.I.Resources.GetResourceAmount(requirement.Type) < requirement.Amount
                        ? UnavailableColor 
                        : AvailableColor;
                    SetRequirementText(requirement, dynamicAmount, index, color);
                }
            }
        }
        
        /// <summary>
        /// Each step relies on the previous one: requirements need `products` from UpdateProducts,
        /// and the amounts need `requirements` and `resourcesAvailable`.
        /// </summary>
        private void UpdateAll()
        {
            UpdateProducts();
            UpdateRequirements();
            UpdateDynamicAmount();
        }
    }
}
