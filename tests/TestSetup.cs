using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide world, so test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Gives each test class its own persistent data folder and a fresh engine world.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        protected EngineTest()
        {
            System.Environment.SetEnvironmentVariable(Application.PersistentDataPathVariable, DataPath);
            Host.Reset();
        }

        public virtual void Dispose()
        {
            Host.Reset();
            if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
        }
    }
}
