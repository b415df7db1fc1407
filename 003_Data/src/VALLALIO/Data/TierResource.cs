using System;
using UnityEngine;

namespace VALLALIO.Data
{
    /// <summary>
    /// A key and an amount as written in pasted or remote JSON tables: k is a ResourceType name (or
    /// a product key), a the amount. The short names are the JSON keys.
    /// </summary>
    [Serializable]
    public struct TierResource
    {
        [SerializeField]
        private string k;
        [SerializeField]
        private int a;

        public string Key { get { return k; } }
        public int Amount { get { return a; } }

        public TierResource(string key, int amount)
        {
            k = key;
            a = amount;
        }
    }
}
