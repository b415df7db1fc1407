/*
 * A billboard text showing a pickup tracker's progress percentage, written once when Setup runs.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using World;

namespace UI.World
{
    public class PlanetPickupProgressTrackerUI : BillboardUI
    {
        [SerializeField] private TextMeshProUGUI percentageText;

        private PlanetPickupProgressTracker _pickupProgressTracker;

        public void Setup(PlanetPickupProgressTracker pickupProgressTracker, Player player)
        {
            base.Setup(player);
            _pickupProgressTracker = pickupProgressTracker;
            UpdateProgressText();
        }

        private void UpdateProgressText()
        {
            // With no tracker it shows 0%; otherwise the value is followed by a percent sign, e.g.
            // 40 shows as 40%.
            percentageText.text = _pickupProgressTracker == null ? "0%" : $"{_pickupProgressTracker.GetProgressPercentage()}%";
        }
    }
}
