/*
 * Contract for persisting entity progress: file location properties, plus saving one entity,
 * loading one by record, and deleting stored data.
 */
namespace Rennotra.Achievements.Storage
{
    public interface IAchievementStorage
    {
        string DirectoryName { get; }
        string DirectoryPath { get; }

        string FileName { get; }
        string FilePath { get; }

        void Save(AchievementEntity entity);
        AchievementEntity Load(AchievementRecord record);
        void Delete();
    }
}
