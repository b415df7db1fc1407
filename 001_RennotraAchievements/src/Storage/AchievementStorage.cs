/*
 * Persists all achievement progress in one JSON file under Unity's persistent data path,
 * optionally inside a named subdirectory. Save rewrites the whole file on each call, replacing the
 * entity's existing record. Load turns a stored record back into an entity or returns a fresh one.
 * Delete removes the named directory, or, when there is none, just the file.
 */
using System.IO;
using System.Linq;
using UnityEngine;

namespace Rennotra.Achievements.Storage
{
    public class AchievementStorage : IAchievementStorage
    {
        public virtual string DirectoryName { get; }
        public virtual string FileName { get; }

        public virtual string DirectoryPath { get => Application.persistentDataPath + "/" + DirectoryName; }
        public virtual string FilePath { get => DirectoryPath + "/" + FileName + ".json"; }
        /// <summary>
        /// False whenever DirectoryName is empty, even though the persistent data path exists.
        /// </summary>
        public virtual bool DirectoryAvailable => !string.IsNullOrEmpty(DirectoryName) && Directory.Exists(DirectoryPath);

        public AchievementStorage(string directoryName = "", string fileName = "Achievements")
        {
            DirectoryName = directoryName;
            FileName = fileName;
        }

        public virtual void Save(AchievementEntity entity)
        {
            // Starts empty, so a missing file yields a save containing only this entity.
            var content = new AchievementSave();

            if (DirectoryAvailable == false)
            {
                Directory.CreateDirectory(DirectoryPath);
            }

            if (File.Exists(FilePath))
            {
                using (StreamReader reader = new StreamReader(FilePath))
                {
                    string text = reader.ReadToEnd();

                    // If parsing throws, content stays the empty save created above.
                    try
                    {
                        content = JsonUtility.FromJson<AchievementSave>(text);
                    }
                    catch { }
                }
            }

            // Removing and then re-adding moves the entity to the end: for records A, B, saving A
            // gives B, A.
            var existRecord = content.Records.FirstOrDefault((record) => record.Id.Equals(entity.Id));

            if (existRecord != null)
            {
                content.Records.Remove(existRecord);
            }

            content.Records.Add((AchievementSaveRecord)entity);

            string json = JsonUtility.ToJson(content, true);

            // FileMode.Create truncates any existing file before the new JSON is written.
            using (StreamWriter writer = new StreamWriter(new FileStream(FilePath, FileMode.Create)))
            {
                writer.Write(json);
            }
        }

        public virtual AchievementEntity Load(AchievementRecord record)
        {
            if (File.Exists(FilePath))
            {
                using (StreamReader reader = new StreamReader(FilePath))
                {
                    string text = reader.ReadToEnd();

                    try
                    {
                        var content = JsonUtility.FromJson<AchievementSave>(text);
                        var records = content.Records;

                        var id = record.Id;

                        // The implicit conversion turns the matching save record into a new,
                        // uninitialized entity.
                        if (records.Any((r) => r.Id.Equals(id)))
                        {
                            return records.FirstOrDefault((r) => r.Id.Equals(id));
                        }
                    }
                    catch { }
                }
            }

            // Reached when there is no file, no matching record, or parsing threw; the entity has
            // value zero and is not completed.
            return new AchievementEntity();
        }

        public virtual void Delete()
        {
            if (DirectoryAvailable)
            {
                Directory.Delete(DirectoryPath, true);
            }
            else if (File.Exists(FilePath))
            {
                File.Delete(FilePath);
            }
        }
    }
}
