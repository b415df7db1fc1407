/*
 * Achievement record that adds a boolean stat setting and a stat id; both properties are virtual
 * so they can be overridden.
 */
using UnityEngine;

namespace Rennotra.Achievements
{
    [CreateAssetMenu(fileName = "AchievementRecord", menuName = "Data/Achievements/SteamAchievementRecord", order = 0)]
    public class SteamAchievementRecord : AchievementRecord
    {
        [SerializeField] protected bool stat;
        [SerializeField] protected string statId;
        
        public virtual bool Stat => stat;
        public virtual string StatId => statId;
    }
}
