/*
 * Collects entity update and completion notifications in one place. The system subscribes
 * InvokeOnUpdated and InvokeOnCompleted to each entity, and listeners attach through the events,
 * whose accessors store handlers in the readable delegate properties.
 */
using System;

namespace Rennotra.Achievements
{
    public class AchievementEventHandler : IAchievementEventHandler
    {
        /// <summary>
        /// Exposed so the current subscribers can be read through the interface.
        /// </summary>
        public virtual Action<AchievementEntity> OnUpdatedAction { get; protected set; } = default;
        public virtual Action<AchievementEntity> OnCompletedAction { get; protected set; } = default;

        public virtual event Action<AchievementEntity> OnUpdated
        {
            add => OnUpdatedAction += value;
            remove => OnUpdatedAction -= value;
        }

        public virtual event Action<AchievementEntity> OnCompleted
        {
            add => OnCompletedAction += value;
            remove => OnCompletedAction -= value;
        }

        public virtual void InvokeOnUpdated(AchievementEntity entity) 
        {
            OnUpdatedAction?.Invoke(entity);
        }

        public virtual void InvokeOnCompleted(AchievementEntity entity)
        {
            OnCompletedAction?.Invoke(entity);
        }
    }
}
