/*
 * Holds an array of zones and finds the first zone whose biome list contains a given biome, or
 * null.
 */
using System.Linq;

using UnityEngine;

namespace Data.Zones
{
    [CreateAssetMenu(fileName = "Zone Collection", menuName = "Data/Zones/Collection", order = 103)]
    public class ZoneDataCollection : ScriptableObject
    {
        [SerializeField]
        private Data.Zones.ZoneData[] zones;

        public Data.Zones.ZoneData GetZoneByBiomeData(BiomeData biomeData) => zones.FirstOrDefault(x => x.ContainsBiome(biomeData));

        /// <summary>
        /// IsNullOrEmpty checks the zones array itself.
        /// </summary>
        public bool IsEmpty() => zones.IsNullOrEmpty();
    }
}
