/*
 * Clock abstraction whose Now value timestamps achievement completions.
 */
using System;

namespace Rennotra.Achievements
{
    public interface IAchievementTimeProvider
    {
        DateTime Now { get; }
    }
}
