/*
 * Caches one AchievementEntity per record Id and loads it from storage on first request. It
 * subscribes storage's Save to the entity's OnUpdated and OnCompleted, so every change is written
 * out. Remove and Clear undo those subscriptions before they drop entities.
 */
using System.Collections.Generic;
using System.Linq;
using Rennotra.Achievements.Storage;

namespace Rennotra.Achievements
{
    public class AchievementRepository : IAchievementRepository
    {
        public virtual IAchievementStorage Storage { get; }
        public virtual Dictionary<string, AchievementEntity> Entities { get; } = new Dictionary<string, AchievementEntity>();

        public AchievementRepository(IAchievementStorage storage)
        {
            Storage = storage;
        }

        public virtual AchievementEntity Get(AchievementRecord record)
        {
            var id = record.Id;

            if (Entities.TryGetValue(id, out var entity))
                return entity;

            // Storage returns an entity without a record, so Initialize must run before the entity
            // is cached to create its actions.
            entity = Storage.Load(record);
            entity.Initialize(record);

            entity.OnUpdated += Storage.Save;
            entity.OnCompleted += Storage.Save;

            Entities.Add(id, entity);

            return entity;
        }

        public virtual List<AchievementEntity> GetAll() => Entities.Values.ToList();

        /// <summary>
        /// Matches on the record's id list, so an entity appears once even if its record lists the
        /// request id several times.
        /// </summary>
        public virtual List<AchievementEntity> GetEntitiesWithActions(UpdateAchievementValueRequest request)
        {
            return Entities.Values
                .Where(entity => entity.Record.UpdateValueRequestIds.Any(id => string.Equals(id, request.Id)))
                .ToList();
        }

        public virtual bool Remove(AchievementRecord record)
        {
            var id = record.Id;

            if (Entities.TryGetValue(id, out var entity))
            {
                entity.Remove();
                entity.OnUpdated -= Storage.Save;
                entity.OnCompleted -= Storage.Save;
            }

            return Entities.Remove(id);
        }

        public virtual void Clear()
        {
            // Removes the first entry repeatedly rather than iterating, because Remove changes the
            // dictionary being walked.
            while (Entities.Keys.Count > 0)
            {
                Remove(Entities.First().Value.Record);
            }
        }

        public virtual bool Contains(AchievementRecord record) => Entities.ContainsKey(record.Id);
    }
}
