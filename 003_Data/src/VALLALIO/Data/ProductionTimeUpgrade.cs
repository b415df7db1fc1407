/*
 * Serializable upgrade pairing its requirements with a production time decrease percent.
 */
using System;
using UnityEngine;

namespace VALLALIO.Data
{
    [Serializable]
    public struct ProductionTimeUpgrade
    {
        [Header("Production Upgrade Info")]
        public UpgradeRequirement upgradeRequirements;

        public float decreasePercent;
    }
}
