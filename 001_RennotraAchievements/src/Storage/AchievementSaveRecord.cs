/*
 * Serializable snapshot of one entity's Id, value and completion state, stored in JSON under
 * single-letter field names, with conversions to and from AchievementEntity.
 */
using System;
using UnityEngine;

namespace Rennotra.Achievements.Storage
{
    [Serializable]
    public class AchievementSaveRecord : IIdentifier
    {
        [SerializeField] protected string i;
        [SerializeField] protected float v;
        [SerializeField] protected bool c;
        [SerializeField] protected long a;

        public virtual string Id { get => i; set => i = value; }
        public virtual float Value { get => v; set => v = value; }
        public virtual bool Completed { get => c; set => c = value; }
        /// <summary>
        /// Stored as ticks. Reading it back builds a DateTime with unspecified Kind, even though
        /// AchievementTimeProvider supplies UTC times.
        /// </summary>
        public virtual DateTime CompletedAt { get => new DateTime(a); set => a = value.Ticks; }

        public static implicit operator AchievementEntity(AchievementSaveRecord record) => Get(record);
        public static explicit operator AchievementSaveRecord(AchievementEntity entity) => new AchievementSaveRecord(entity);

        public AchievementSaveRecord(AchievementEntity entity)
        {
            Id = entity.Id;
            Value = entity.Value;
            Completed = entity.Completed;
            CompletedAt = entity.CompletedAt;
        }

        /// <summary>
        /// The resulting entity carries no record or Id, so it needs Initialize before use.
        /// </summary>
        protected static AchievementEntity Get(AchievementSaveRecord record) => new AchievementEntity(record.Value, record.Completed, record.CompletedAt);
    }
}
