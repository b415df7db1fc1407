/*
 * Shows one tracked resource as an icon and a "current/total" count.
 */
using Data.Trackers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.PerPlayerUI
{
    public class ZonePickupSlot : MonoBehaviour
    {
        [SerializeField] private Image resourceImage;
        [SerializeField] private TextMeshProUGUI resourceAmountText;

        private PickupTrackStatus _cachedPickupTrackStatus;

        public void Setup(PickupTrackStatus pickupTrackStatus)
        {
            // The slot stays hidden until the resource sprite loads, while the count text is set
            // immediately, e.g. 3 of 10 reads "3/10".
            gameObject.SetActive(false);
            AssetData.LoadResourceData(pickupTrackStatus.Resource, data =>
            {
                data.LoadSprite(sprite =>
                {
                    resourceImage.sprite = sprite;
                    gameObject.SetActive(true);
                });
            });

            var text = $"{pickupTrackStatus.CurrentAmount}/{pickupTrackStatus.TotalAmount}";
            resourceAmountText.text = text;
        }
    }
}
