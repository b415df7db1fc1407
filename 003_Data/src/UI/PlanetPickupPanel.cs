using System;
using System.Collections.Generic;
using Data.Trackers;
using UI.PerPlayerUI;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// One slot per tracked pickup resource of a planet, showing collected over total. Slots are
    /// made from the prefab when more are needed and hidden when fewer are.
    /// </summary>
    public class PlanetPickupPanel : MonoBehaviour
    {
        [SerializeField] private ZonePickupSlot slotPrefab;
        [SerializeField] private Transform slotHolder;
        [SerializeField] private List<ZonePickupSlot> slots = new List<ZonePickupSlot>();

        public void UpdatePickupSlots(PickupTrackStatusCollection pickupTrackStatusCollection)
        {
            PickupTrackStatus[] pickups = pickupTrackStatusCollection?.Pickups ?? Array.Empty<PickupTrackStatus>();

            while (slots.Count < pickups.Length)
                slots.Add(Instantiate(slotPrefab, slotHolder ? slotHolder : transform));

            for (int i = 0; i < slots.Count; i++)
            {
                // A slot shows itself once its resource sprite has loaded.
                if (i < pickups.Length)
                    slots[i].Setup(pickups[i]);
                else
                    slots[i].gameObject.SetActive(false);
            }
        }
    }
}
