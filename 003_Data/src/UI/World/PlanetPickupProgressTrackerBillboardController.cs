/*
 * A billboard controller that gives each input user a pickup-progress billboard. Initialize stores
 * the tracker and then runs the base initialization. SetupNewEntity spawns a pooled UI and places
 * it at the controller's origin. It then sets the UI up with the tracker and player and records it
 * under the user's index.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using World;

namespace UI.World
{
    public class PlanetPickupProgressTrackerBillboardController : BillboardController
    {
        private PlanetPickupProgressTracker _pickupProgressTracker;
        
        public void Initialize(PlanetPickupProgressTracker pickupProgressTracker, Action onEntityInitialized = null, AssetReference assetReferenceOverride = null)
        {
            _pickupProgressTracker = pickupProgressTracker;
            Initialize(onEntityInitialized, assetReferenceOverride);
        }

        protected override void SetupNewEntity(Player player, InputManagement.InputUser user)
        {
            // The as-cast yields null if the pooled object isn't a PlanetPickupProgressTrackerUI,
            // and then nothing is set up or recorded.
            PlanetPickupProgressTrackerUI billboardUI = PoolManager.Spawn(BillboardUI) as PlanetPickupProgressTrackerUI;

            if (billboardUI == null) return;
            
            billboardUI.Initialize(LevelManager.I.CurrentLevel, this, OnEntityInitialized);
            
            Transform t = billboardUI.transform;
            t.SetParent(transform);
            // Parented to the controller with zero local offset, so it sits at the controller's
            // position.
            t.localPosition = Vector3.zero;
            billboardUI.gameObject.SetActive(true);
            
            billboardUI.Setup(_pickupProgressTracker, player);
            BillboardUIEntities.Add(user.Index, billboardUI);
        }
    }
}
