/*
 * Serializable inspector record that pairs a stat id with a level index, exposed as read-only
 * auto-properties.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

namespace VALLALIO.Achievements.Updaters
{
    [Serializable]
    public class SharkAchievementData
    {
        [field: SerializeField]
        public string StatId { get; private set; }
        [field: SerializeField]
        public int LevelIndex { get; private set; }
    }
}
