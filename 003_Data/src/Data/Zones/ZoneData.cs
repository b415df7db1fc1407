/*
 * Describes one zone: a name key, an optional pickup tracker and the biomes it covers. Biome
 * membership is tested by asset name.
 */
using System.Linq;

using Data.Trackers;

using UnityEngine;

namespace Data.Zones
{
    [CreateAssetMenu(fileName = "Zone", menuName = "Data/Zones/Zone")]
    public class ZoneData : ScriptableObject
    {
        [SerializeField] private                   string                   nameKey;
        [SerializeField] private                   PlanetPickupTrackerData  planetPickupTrackerData;
        [SerializeField] private System.Collections.Generic.List<BiomeData> biomes = new();
        public                   string NameKey => nameKey;

        /// <summary>
        /// Matches by asset name, so a different instance with the same name counts as contained.
        /// Every list entry must be non-null.
        /// </summary>
        public bool ContainsBiome(BiomeData biomeData) => biomes.Any(x => x.name == biomeData.name);

        public PickupTrackStatusCollection CreatePlanetPickupTrackerCollection()
        {
            // Returns null when no tracker is assigned.
            return planetPickupTrackerData != null ? planetPickupTrackerData.CreatePickupTrackStatusCollection() : null;
        }
    }
}
