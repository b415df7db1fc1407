/*
 * Serializable wrapper that exposes an array of RemoteRefineryData as read-only.
 */
using System;

namespace Data.Repositories
{
    [Serializable]
    public class RemoteRefinery
    {
        [UnityEngine.SerializeField] private RemoteRefineryData[] remoteRefineries;
        public                               RemoteRefineryData[] RemoteRefineries => remoteRefineries;
    }
}
