/*
 * Asset that groups several damage zone records into one serialized list, so that a single asset
 * can carry a whole set of zones.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Data.Repositories.AbilityRepository.Abilities.DamageZone
{
    [CreateAssetMenu(fileName = "NewDamageZonesRecord",menuName = "Records/Abilities/Damage Zones", order = 9999)]
    public class DamageZonesRecord : ScriptableObject
    {
        [SerializeField] private List<DamageZoneRecord> zones = new List<DamageZoneRecord>();

        public List<DamageZoneRecord> Zones => zones;
    }
}
