/*
 * Serializable upgrade step: a required tier, upgrade requirements, and product requirements with
 * an amount, grouped under inspector headers.
 */
using System;
using UnityEngine;

namespace VALLALIO.Data
{
    [Serializable]
    public struct ConversionRateUpgrade
    {
        [Header("Production Upgrade Info")]
        public int requiredTier;

        [Header("Upgrade Requirements")]
        public UpgradeRequirement upgradeRequirements;

        public ResourceCollection productRequirements;
        public int productAmount;
    }
}
