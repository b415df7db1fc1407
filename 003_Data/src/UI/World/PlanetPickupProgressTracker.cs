using Data.Trackers;
using UnityEngine;

namespace UI.World
{
    /// <summary>
    /// Shows nearby players how much of a planet's tracked pickups has been collected, on a
    /// billboard made from the asset data's progress billboard controller.
    /// </summary>
    public class PlanetPickupProgressTracker : MonoBehaviour
    {
        [SerializeField] private PlanetPickupTrackerData pickupTrackerData;
        [SerializeField] private Optional<Transform> billboard = new Optional<Transform>(null, false);

        private PlanetPickupProgressTrackerBillboardController _billboardController;

        private void Awake()
        {
            Transform holder = billboard != null && billboard.Enabled ? billboard.Value : transform;
            _billboardController = Instantiate(AssetManager.I.Assets.PickupProgressTrackerBillboardController, holder);
            _billboardController.Initialize(this);
        }

        /// <summary>
        /// Collected share in whole percent, read from the saves each call; 0 without tracker data.
        /// </summary>
        public int GetProgressPercentage()
        {
            if (pickupTrackerData == null)
                return 0;

            return pickupTrackerData.CreatePickupTrackStatusCollection().GetProgressionPercentageRounded();
        }
    }
}
