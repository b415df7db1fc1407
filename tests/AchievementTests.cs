/*
 * Drives an achievement system with UpdateAchievementValueCommand requests against a record whose
 * MaxValue is 5, and checks progress, completion, the events raised and what the storage file
 * holds. xUnit makes a new instance for each test, so every test gets its own storage, handler,
 * clock, event lists and system from the constructor. The handler's OnUpdated and OnCompleted
 * events are collected into lists so the tests can count them. Persistence is checked by reading
 * the same storage through a fresh AchievementRepository.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Rennotra.Achievements;
using Rennotra.Achievements.Commands;
using Rennotra.Achievements.Storage;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class AchievementTests : EngineTest
    {
        /// <summary>
        /// A clock that never moves, so CompletedAt can be compared exactly with time.Now.
        /// </summary>
        sealed class FixedTime : IAchievementTimeProvider
        {
            public DateTime Now { get; } = new DateTime(2026, 3, 4, 5, 6, 7);
        }

        readonly AchievementStorage storage = new AchievementStorage("Achievements");
        readonly AchievementEventHandler handler = new AchievementEventHandler();
        readonly FixedTime time = new FixedTime();
        readonly AchievementRecord record;
        readonly List<AchievementEntity> updated = new List<AchievementEntity>(), completed = new List<AchievementEntity>();
        AchievementSystem system;

        public AchievementTests()
        {
            record = ScriptableObject.CreateInstance<AchievementRecord>();
            record.Id = "kills";
            record.MaxValue = 5;
            record.UpdateValueRequestIds = new List<string> { "enemy_killed" };
            // Every update and completion the handler raises is collected here.
            handler.OnUpdated += updated.Add;
            handler.OnCompleted += completed.Add;
            system = new AchievementSystem(new AchievementRepository(storage), time, handler);
        }

        /// <summary>
        /// Sends the request id that the record lists in UpdateValueRequestIds, so the system
        /// counts it.
        /// </summary>
        void Send(float value) => new UpdateAchievementValueCommand(system, new UpdateAchievementValueRequest("enemy_killed", value)).Execute();

        /// <summary>
        /// Traces the sums: 3 + 1 = 4 stays below 5, so the achievement is not complete; + 10 would
        /// give 14, but the value stops at the maximum of 5. Three updates are raised, but
        /// completion is raised only once.
        /// </summary>
        [Fact]
        public void RequestsRaiseProgressCompleteAndPersist()
        {
            var entity = system.Get(record);
            Send(3);
            Send(1);
            Assert.Equal(4, entity.Value);
            Assert.False(entity.Completed);

            Send(10);
            Assert.Equal(5, entity.Value);
            Assert.True(entity.Completed);
            Assert.Equal(time.Now, entity.CompletedAt);
            Assert.Equal(3, updated.Count);
            Assert.Same(entity, Assert.Single(completed));

            // A fresh repository over the same storage sees the completed state, so it was written
            // out. Ticks are compared so the round trip must keep full time precision.
            var loaded = new AchievementRepository(storage).Get(record);
            Assert.Equal(5, loaded.Value);
            Assert.True(loaded.Completed);
            Assert.Equal(time.Now.Ticks, loaded.CompletedAt.Ticks);

            // After Delete the file is gone, and a new load starts again at 0.
            storage.Delete();
            Assert.False(File.Exists(storage.FilePath));
            Assert.Equal(0, new AchievementRepository(storage).Get(record).Value);
        }

        /// <summary>
        /// Neither a zero amount nor an id the record doesn't list raises an update. No save file
        /// is written either.
        /// </summary>
        [Fact]
        public void ZeroRequestChangesNothingAndOtherIdsAreIgnored()
        {
            var entity = system.Get(record);
            Send(0);
            new UpdateAchievementValueCommand(system, new UpdateAchievementValueRequest("other", 2)).Execute();
            Assert.Equal(0, entity.Value);
            Assert.Empty(updated);
            Assert.False(File.Exists(storage.FilePath));
        }

        [Fact]
        public void DecreaseBelowTargetClearsCompletion()
        {
            var entity = system.Get(record);
            Send(5);
            Assert.True(entity.Completed);
            // 5 - 2 = 3 is below the maximum, so completion is cleared, CompletedAt goes back to
            // default and the cleared state is persisted.
            Send(-2);
            Assert.Equal(3, entity.Value);
            Assert.False(entity.Completed);
            Assert.Equal(default, entity.CompletedAt);
            Assert.False(new AchievementRepository(storage).Get(record).Completed);
        }

        [Fact]
        public void UnreadableSaveLoadsAsZeroProgress()
        {
            // Puts unparsable text where the save is read. Loading must give zero progress instead
            // of throwing.
            Directory.CreateDirectory(storage.DirectoryPath);
            File.WriteAllText(storage.FilePath, "{ not json");
            var entity = system.Get(record);
            Assert.Equal(0, entity.Value);
            Assert.False(entity.Completed);
        }

        /// <summary>
        /// After Remove, and likewise after Clear, the entity no longer reports events or saves. A
        /// direct update to 5 leaves it incomplete and writes no file.
        /// </summary>
        [Fact]
        public void RemoveAndClearDetachHandlers()
        {
            var entity = system.Get(record);
            Assert.True(system.Remove(record));
            Assert.False(system.Repository.Contains(record));
            entity.Update(new UpdateAchievementValueRequest("enemy_killed", 5));
            Assert.Empty(updated);
            Assert.False(entity.Completed);
            Assert.False(File.Exists(storage.FilePath));

            var again = system.Get(record);
            system.Clear();
            Assert.Empty(system.Repository.GetAll());
            again.Update(new UpdateAchievementValueRequest("enemy_killed", 5));
            Assert.Empty(updated);
            Assert.False(File.Exists(storage.FilePath));
        }
    }
}
