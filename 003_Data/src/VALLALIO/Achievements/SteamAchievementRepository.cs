/*
 * Repository that caches one Steam-backed entity per record id.
 */
using System.Collections.Generic;
using UnityEngine;
using Rennotra.Achievements;

namespace VALLALIO.Achievements {
    public class SteamAchievementRepository : AchievementRepository {
        public SteamAchievementRepository() : base(null) {

        }

        /// <summary>
        /// Returns the cached entity for the record id. Otherwise it creates an entity, initializes
        /// it from Steam and caches it, so repeated calls share one instance.
        /// </summary>
        public override AchievementEntity Get(AchievementRecord record) {
            var id = record.Id;

            if(Entities.TryGetValue(id, out var entity)) {
                return entity;
            }

            entity = new SteamAchievementEntity();
            entity.Initialize(record);
            Entities.Add(id, entity);

            return entity;
        }

        public override bool Remove(AchievementRecord record) {
            var id = record.Id;

            if(Entities.TryGetValue(id, out var entity)) {
                entity.Remove();
            }

            // Returns false when no entity with that id was cached.
            return Entities.Remove(id);
        }
    }
}
