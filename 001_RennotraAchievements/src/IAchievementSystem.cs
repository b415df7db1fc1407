/*
 * Contract for the achievement facade, which exposes its repository, clock and event handler and
 * manages entity lifetimes and completion.
 */
namespace Rennotra.Achievements
{
    public interface IAchievementSystem
    {
        IAchievementRepository Repository { get; }
        IAchievementTimeProvider TimeProvider { get; }
        IAchievementEventHandler EventHandler { get; }

        AchievementEntity Get(AchievementRecord record);
        bool Remove(AchievementRecord record);
        void OnMaxValueReached(AchievementEntity entity);
        void Clear();
    }
}
