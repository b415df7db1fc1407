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
    /// run in the same folder reads them.
    /// </summary>
    public class BootTests : EngineTest
    {
        [Fact]
        public void BootReachesTheMainMenuAndTheNextRunLoadsItsSaves()
        {
            Assert.Null(Boot.Run(Program.FrameBudget));
            Assert.True(GameManager.I.GameLoaded);
            Assert.Equal(GameScreenType.MainMenu, GameUI.I.CurrentScreen.Type);
            Assert.Equal(Boot.LevelKey, LevelManager.I.CurrentLevel.Data.Key);
            Assert.Same(LevelManager.I.CurrentLevel.MainPlayer, InputManagement.InputManager.I.MainUser.Player);

            // Played time is what a session leaves behind; quitting writes it with every other save.
            SaveManager.I.Time.TotalPlaytime = 42f;
            SaveManager.I.Time.Save();
            Application.Quit();
            var saves = SaveManager.I;
            foreach (SaveBase save in new SaveBase[] { saves.Settings, saves.Game, saves.Time, saves.CurrentLevel })
                Assert.True(File.Exists(save.FileInfo.path), save.FileInfo.path);

            // The next run is a new process, as the player's is: the game's static caches start empty again.
            var output = RunStart();
            Assert.Contains("main menu open", output);
            Assert.Contains("Saves/Remote/0/TimeSaveData.json: loaded", output);
            Assert.Contains("playtime 42s", output);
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
