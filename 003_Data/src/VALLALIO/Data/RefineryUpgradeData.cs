/*
 * Asset describing refinery upgrades: production-time tiers, conversion-rate tiers, and per-tier
 * bonus and prestige numbers. FindNextConversionUpgrade picks the conversion tier that follows a
 * refinery's saved upgrade level. The two text areas accept JSON, which the private parse methods
 * turn into replacement upgrade arrays before emptying the text so the same JSON is not applied
 * twice. The Remote structs mirror that JSON, and their short field names are the keys JsonUtility
 * matches.
 */
using UnityEngine;
using Sirenix.Utilities;

namespace VALLALIO.Data {
    [CreateAssetMenu(fileName = "RefineryUpgradeData", menuName = "Data/RefineryUpgrade", order = 105)]
    public class RefineryUpgradeData : ScriptableObject {
        [SerializeField]
        private ProductionTimeUpgrade[] productionTimeUpgrades = default;
        [SerializeField]
        private ConversionRateUpgrade[] conversionRateUpgrades = default;
        [SerializeField, Tooltip("Additional percent to products")]
        private int bonusPerTier = default;
        [SerializeField]
        private int prestigePerTier = default;

        [TextArea(0, 1000), SerializeField]
        private string timeUpgradesJSON = default;
        [TextArea(0, 1000), SerializeField]
        private string conversionUpgradesJSON = default;

        public ProductionTimeUpgrade[] ProductionTimeUpgrades { get { return productionTimeUpgrades; } }
        public ConversionRateUpgrade[] ConversionRateUpgrades { get { return conversionRateUpgrades; } }
        public int BonusPerTier { get { return bonusPerTier; } }
        public int PrestigePerTier { get { return prestigePerTier; } }

        /// <summary>
        /// Returns false only when there are no conversion upgrades. Otherwise it walks down from
        /// the highest index to the first index not above the saved tier level, then returns the
        /// entry after it, or the last entry when already at the top. With three upgrades, level 0
        /// gives index 1 and level 5 gives index 2; a negative level falls through to index 0.
        /// </summary>
        public bool FindNextConversionUpgrade(RefineryType refineryType, out ConversionRateUpgrade nextConversionUpgrade) {
            nextConversionUpgrade = default;

            if(ConversionRateUpgrades.Length == 0) {
                return false;
            }

            GameSave.RefineryUpgrade upgradeDetails = SaveManager.I.Game.GetRefineryUpgrade(refineryType);

            for(int i = ConversionRateUpgrades.Length - 1; i >= 0; i--) {
                if(upgradeDetails.TierUpgradeLevel >= i) {

                    if(i < ConversionRateUpgrades.Length - 1) {
                        nextConversionUpgrade = ConversionRateUpgrades[i + 1];
                    } else {
                        nextConversionUpgrade = ConversionRateUpgrades[i];
                    }

                    return true;
                }
            }

            nextConversionUpgrade = ConversionRateUpgrades[0];
            return true;
        }

        private void ParseTimeUpgradesJSON() {
            // Blank text means there is nothing to import, and the existing array is kept.
            if(timeUpgradesJSON.IsNullOrWhitespace()) {
                return;
            }

            ProductionTimeRemote timeUpgrades = JsonUtility.FromJson<ProductionTimeRemote>(timeUpgradesJSON);

            // JSON with no entries also leaves both the array and the text unchanged.
            if(timeUpgrades.ProductionTimeUpgrades.IsNullOrEmpty()) {
                return;
            }

            // The whole array is rebuilt from the JSON, so entries that exist only in the asset
            // are dropped.
            productionTimeUpgrades = new ProductionTimeUpgrade[timeUpgrades.ProductionTimeUpgrades.Length];

            for(int i = 0; i < timeUpgrades.ProductionTimeUpgrades.Length; i++) {
                productionTimeUpgrades[i].decreasePercent = timeUpgrades.ProductionTimeUpgrades[i].DecreasePercent;

                //Time requirement
                ProductionTimeUpgradeRemote requirementsJSON = timeUpgrades.ProductionTimeUpgrades[i];
                ResourceCollection resources = new ResourceCollection() { resources = new ResourceInfo[requirementsJSON.UpgradeRequirements.Length] };

                for(int x = 0; x < requirementsJSON.UpgradeRequirements.Length; x++) {
                    TierResource tierResource = requirementsJSON.UpgradeRequirements[x];
                    // Enum.Parse is case-sensitive here. It throws if the key does not name a
                    // ResourceType, which stops the import before the text is cleared.
                    ResourceType type = (ResourceType)System.Enum.Parse(typeof(ResourceType), tierResource.Key);
                    resources.resources[x] = new ResourceInfo(type, tierResource.Amount);
                }

                productionTimeUpgrades[i].upgradeRequirements = new UpgradeRequirement();
                productionTimeUpgrades[i].upgradeRequirements.resourceRequirements = resources;
                productionTimeUpgrades[i].upgradeRequirements.ticketRequirement = requirementsJSON.TicketRequirement;
            }

            // Emptying the text marks the import as done, and the parsed array remains as the
            // serialized data.
            timeUpgradesJSON = "";
        }

        /// <summary>
        /// Same import as the time upgrades, but each conversion tier also reads a required tier,
        /// product resources and a product amount.
        /// </summary>
        private void ParseConversionRateUpgradesJSON() {
            if(conversionUpgradesJSON.IsNullOrWhitespace()) {
                return;
            }

            ConversionRateRemote conversionRateJSON = JsonUtility.FromJson<ConversionRateRemote>(conversionUpgradesJSON);

            if(conversionRateJSON.ConversionRates.IsNullOrEmpty()) {
                return;
            }

            conversionRateUpgrades = new ConversionRateUpgrade[conversionRateJSON.ConversionRates.Length];

            for(int i = 0; i < conversionRateJSON.ConversionRates.Length; i++) {
                conversionRateUpgrades[i].requiredTier = conversionRateJSON.ConversionRates[i].RequiredTier;

                //Requirement
                ConversionRateUpgradeRemote requirementsJSON = conversionRateJSON.ConversionRates[i];
                ResourceCollection resources = new ResourceCollection() { resources = new ResourceInfo[requirementsJSON.UpgradeRequirements.Length] };

                for(int x = 0; x < requirementsJSON.UpgradeRequirements.Length; x++) {
                    TierResource tierResource = requirementsJSON.UpgradeRequirements[x];
                    ResourceType type = (ResourceType)System.Enum.Parse(typeof(ResourceType), tierResource.Key);
                    resources.resources[x] = new ResourceInfo(type, tierResource.Amount);
                }

                conversionRateUpgrades[i].upgradeRequirements = new UpgradeRequirement();
                conversionRateUpgrades[i].upgradeRequirements.resourceRequirements = resources;
                conversionRateUpgrades[i].upgradeRequirements.ticketRequirement = requirementsJSON.TicketRequirement;

                //Product amount
                ResourceCollection productAmount = new ResourceCollection() { resources = new ResourceInfo[requirementsJSON.ProductRequirements.Length] };

                for(int x = 0; x < requirementsJSON.ProductRequirements.Length; x++) {
                    TierResource tierResource = requirementsJSON.ProductRequirements[x];
                    ResourceType type = (ResourceType)System.Enum.Parse(typeof(ResourceType), tierResource.Key);
                    productAmount.resources[x] = new ResourceInfo(type, tierResource.Amount);
                }

                conversionRateUpgrades[i].productRequirements = new ResourceCollection();
                conversionRateUpgrades[i].productRequirements = productAmount;
                conversionRateUpgrades[i].productAmount = conversionRateJSON.ConversionRates[i].ProductAmount;
            }

            conversionUpgradesJSON = "";
        }
    }

    /// <summary>
    /// Root of the time-upgrade JSON; its array is read under the key ptu.
    /// </summary>
    [System.Serializable]
    public struct ProductionTimeRemote {
        [SerializeField]
        private ProductionTimeUpgradeRemote[] ptu;

        public ProductionTimeUpgradeRemote[] ProductionTimeUpgrades { get { return ptu; } }
    }

    /// <summary>
    /// One production-time tier as JSON. The getters map ur to resource requirements, tr to the
    /// ticket requirement and dp to the decrease percent.
    /// </summary>
    [System.Serializable]
    public struct ProductionTimeUpgradeRemote {
        [SerializeField]
        private TierResource[] ur;
        [SerializeField]
        private int tr;
        [SerializeField]
        private float dp;

        public TierResource[] UpgradeRequirements { get { return ur; } }
        public int TicketRequirement { get { return tr; } }
        public float DecreasePercent { get { return dp; } }
    }

    /// <summary>
    /// Root of the conversion JSON; its array is read under the key crr.
    /// </summary>
    [System.Serializable]
    public struct ConversionRateRemote {
        [SerializeField]
        private ConversionRateUpgradeRemote[] crr;

        public ConversionRateUpgradeRemote[] ConversionRates { get { return crr; } }
    }

    /// <summary>
    /// One conversion tier as JSON. The getters map rt, ur, tr, pr and pa to required tier, upgrade
    /// requirements, tickets, product requirements and product amount.
    /// </summary>
    [System.Serializable]
    public struct ConversionRateUpgradeRemote {
        [SerializeField]
        private int rt;
        [SerializeField]
        private TierResource[] ur;
        [SerializeField]
        private int tr;
        [SerializeField]
        private TierResource[] pr;
        [SerializeField]
        private int pa;

        public int RequiredTier { get { return rt; } }
        public TierResource[] UpgradeRequirements { get { return ur; } }
        public int TicketRequirement { get { return tr; } }
        public TierResource[] ProductRequirements { get { return pr; } }
        public int ProductAmount { get { return pa; } }
    }

    /// <summary>
    /// Resource and ticket cost, used by both kinds of upgrade.
    /// </summary>
    [System.Serializable]
    public class UpgradeRequirement {
        public ResourceCollection resourceRequirements;
        public int ticketRequirement;
    }
}
