/*
 * Editor-created asset that defines one achievement: its Id, a display name key, the MaxValue at
 * which it completes, and the request ids whose updates change its progress.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rennotra.Achievements
{
    [CreateAssetMenu(fileName = "AchievementRecord", menuName = "Data/Achievements/AchievementRecord", order = 0)]
    public class AchievementRecord : ScriptableObject, IIdentifier
    {
        [field: SerializeField] public virtual string Id { get; set; }
        [field: SerializeField] public virtual string DisplayNameKey { get; set; }
        [field: SerializeField] public virtual float MaxValue { get; set; }
        [field: SerializeField] public virtual List<string> UpdateValueRequestIds { get; set; } = new List<string>();
    }
}
