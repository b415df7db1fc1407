using UnityEngine;
using VALLALIO.Data;

namespace Data.Repositories
{
    /// <summary>
    /// One refinery tier in the compact remote format: r the resources the tier asks for (keys are
    /// ResourceType names), p the products it gives and a the products given for watching an ad
    /// (keys are product keys).
    /// </summary>
    [System.Serializable]
    public struct RefineryTierData
    {
        [SerializeField] private TierResource[] r;
        [SerializeField] private TierResource[] p;
        [SerializeField] private TierResource[] a;

        public TierResource[] Requirements  => r;
        public TierResource[] Products      => p;
        public TierResource[] ProductsForAd => a;
    }
}
