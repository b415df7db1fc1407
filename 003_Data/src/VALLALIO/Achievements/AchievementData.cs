/*
 * Asset that holds the achievement records the manager registers with its achievement system
 * during initialization.
 */
using UnityEngine;
using Rennotra.Achievements;

namespace VALLALIO.Achievements {
    [CreateAssetMenu(fileName = "AchievementData", menuName = "Data/Achievements/AchievementData", order = 0)]
    public class AchievementData : ScriptableObject {
        [field: SerializeField]
        public AchievementRecord[] Records { get; private set; }
    }
}
