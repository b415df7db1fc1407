// The start: boots the game to its main menu as the player does, reports what the boot did, then quits as the player does.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Start
{
    public static class Program
    {
        public const int FrameBudget = 3000;

        public static int Main()
        {
            var folder = Application.persistentDataPath;
            var earlier = SaveFiles(folder).ToDictionary(file => file, File.GetLastWriteTime);
            Console.WriteLine($"Saves folder: {folder} ({earlier.Count} save files from an earlier run)");

            var failure = Boot.Run(FrameBudget, Console.WriteLine);
            if (failure != null)
            {
                Console.Error.WriteLine($"Boot failed after {Time.frameCount} frames: {failure}");
                return 1;
            }

            // What the boot read: files an earlier run wrote, or new saves where there were none.
            var saves = SaveManager.I;
            foreach (SaveBase save in new SaveBase[] { saves.Settings, saves.Game, saves.Time, saves.CurrentLevel })
            {
                var path = Path.GetFullPath(save.FileInfo.path);
                Console.WriteLine($"  {Path.GetRelativePath(folder, path).Replace('\\', '/')}: " + (earlier.TryGetValue(path, out var time) ? $"loaded (written {time:yyyy-MM-dd HH:mm:ss})" : "new"));
            }
            Console.WriteLine($"  current level {saves.Game.CurrentLevel}, playtime {saves.Time.TotalPlaytime}s, last played {saves.Time.Date}");

            // Closing the player: the game saves on OnApplicationQuit.
            Application.Quit();
            var written = SaveFiles(folder).Count(file => !earlier.TryGetValue(file, out var before) || File.GetLastWriteTime(file) != before);
            Console.WriteLine($"Quit: {written} save files written to {folder}");
            return 0;
        }

        static string[] SaveFiles(string folder)
            => Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json", SearchOption.AllDirectories).Select(Path.GetFullPath).ToArray() : Array.Empty<string>();
    }
}
