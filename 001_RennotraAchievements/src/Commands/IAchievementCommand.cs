/*
 * A single runnable action, implemented by the value update command.
 */
namespace Rennotra.Achievements.Commands
{
    public interface IAchievementCommand
    {
        void Execute();
    }
}
