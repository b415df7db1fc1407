/*
 * Contract for the notification hub: readable delegates, subscribable events, and the invoke
 * methods the system attaches to entity events.
 */
using System;

namespace Rennotra.Achievements
{
    public interface IAchievementEventHandler
    {
        Action<AchievementEntity> OnUpdatedAction { get; }
        Action<AchievementEntity> OnCompletedAction { get; }

        event Action<AchievementEntity> OnUpdated;
        event Action<AchievementEntity> OnCompleted;

        void InvokeOnUpdated(AchievementEntity entity);
        void InvokeOnCompleted(AchievementEntity entity);
    }
}
