// The player's data that play reads (camera blends and cameras, canvas parts, the exit pop-up), the level list with each level's scene, and the input maps' actions.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Start
{
    public static partial class Boot
    {
        public const string SecondLevelKey = "Level_2";
        public const string CreditsLevelKey = "Credits";

        /// <summary>
        /// The level list: each level's key (its scene's name too), its one-based number and its planet's title. The
        /// credits level has the number MainMenuScreen.CreditsButton asks for (its creditsLevelIndex, -2000).
        /// </summary>
        public static readonly (string key, int number, string title)[] Levels =
        {
            (LevelKey, 1, "Planet 1"),
            (SecondLevelKey, 2, "Planet 2"),
            (CreditsLevelKey, -2000, "Credits"),
        };

        /// <summary>The debug profile's level lists: every level's scene under its key, numbered as in Levels.</summary>
        static void LevelList(DebugData debugData)
        {
            Set(debugData, "remoteLevelJSON", JsonUtility.ToJson(new RemoteLevels { remoteLevels = Levels.Select(level => new RemoteLevel { k = level.key, p = level.key }).ToArray() }));
            Set(debugData, "manualLevelJSON", JsonUtility.ToJson(new ManualLevels { manualLevels = Levels.Select(level => new ManualLevel { k = level.key, n = level.number }).ToArray() }));
        }

        /// <summary>The main levels in AssetData, each on its own planet.</summary>
        static void PlanetLevels(AssetData data)
        {
            var numbers = Levels.Where(level => level.number > 0).Select(level => level.number).ToArray();
            Set(data, "levelIndexes", numbers);
            Set(data, "planetConnectedLevels", numbers.Select(number => new PlanetConnectedLevels(number, new List<int> { number })).ToList());
        }
    }
}
