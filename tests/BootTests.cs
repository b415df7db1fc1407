using System;
using System.Diagnostics;
using System.IO;
using Start;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The start as the player runs it: the game scene boots to the main menu, quitting writes the saves, and the next
    /// run in the same folder reads them. Each run is a process of its own; the in-process boot is the Game fixture's.
    /// </summary>
    public class BootTests : EngineTest
    {
        [Fact]
        public void TheNextRunLoadsTheSavesTheFirstWroteOnQuit()
        {
            var first = RunStart();
            Assert.Contains("main menu open", first);
            Assert.Contains("Saves/Remote/0/TimeSaveData.json: new", first);
            Assert.Contains("save files written", first);

            // The next run is a new process, as the player's is: the game's static caches start empty again.
            var output = RunStart();
            Assert.Contains("main menu open", output);
            Assert.Contains("Saves/Remote/0/TimeSaveData.json: loaded", output);
        }

        string RunStart()
        {
            var start = new ProcessStartInfo(System.Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.ArgumentList.Add(typeof(Program).Assembly.Location);
            start.Environment[Application.PersistentDataPathVariable] = DataPath;
            using var process = Process.Start(start);
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, output + error.Result);
            return output;
        }
    }
}
