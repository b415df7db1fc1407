/*
 * Serializable refinery entry whose fields k, d, q and t are read through Key, Duration, Queue and
 * RemoteRefineryTiers.
 */
using System;

using UnityEngine;

namespace Data.Repositories
{
    [System.Serializable]
    public struct RemoteRefineryData
    {
        [SerializeField] private string              k;
        [SerializeField] private float               d;
        [SerializeField] private int                 q;
        [SerializeField] private RefineryTierData[] t;

        public string Key                        => k;
        public float  Duration                   => d;
        public int    Queue                      => q;
        public RefineryTierData[] RemoteRefineryTiers => t;
    }
}
