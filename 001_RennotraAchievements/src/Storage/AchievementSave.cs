/*
 * Serializable root of the JSON save file, holding one save record per achievement under the field
 * name r.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rennotra.Achievements.Storage
{
    [Serializable]
    public class AchievementSave
    {
        [SerializeField] protected List<AchievementSaveRecord> r = new List<AchievementSaveRecord>();

        public virtual List<AchievementSaveRecord> Records { get => r; set => r = value; }
    }
}
