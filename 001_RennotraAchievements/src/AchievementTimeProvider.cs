/*
 * Supplies completion timestamps from the system clock in UTC.
 */
using System;

namespace Rennotra.Achievements
{
    public class AchievementTimeProvider : IAchievementTimeProvider
    {
        public virtual DateTime Now => DateTime.UtcNow;

        public AchievementTimeProvider() { }
    }
}
