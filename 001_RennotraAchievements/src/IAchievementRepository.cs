/*
 * Contract for the entity cache: lookup and lazy load by record, listing, filtering by request id,
 * removal, clearing and membership checks, plus access to storage.
 */
using System.Collections.Generic;
using Rennotra.Achievements.Storage;

namespace Rennotra.Achievements
{
    public interface IAchievementRepository
    {
        IAchievementStorage Storage { get; }
        Dictionary<string, AchievementEntity> Entities { get; }
        AchievementEntity Get(AchievementRecord record);
        List<AchievementEntity> GetAll();
        List<AchievementEntity> GetEntitiesWithActions(UpdateAchievementValueRequest request);
        bool Remove(AchievementRecord record);
        void Clear();
        bool Contains(AchievementRecord record);
    }
}
