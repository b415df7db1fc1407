/*
 * Achievement entity whose state comes from Steam user stats. Initialize loads the stat value for
 * stat-backed records and the unlocked flag for all records; when a record has no stat, its value
 * is 1 if unlocked and 0 if locked. CompletedAt asks Steam on each read and returns
 * DateTime.MinValue when the call fails.
 */
using UnityEngine;
using Rennotra.Achievements;
using Steamworks;

namespace VALLALIO.Achievements {
    public class SteamAchievementEntity : AchievementEntity {
        public SteamAchievementRecord SteamRecord {
            get {
                return (SteamAchievementRecord)Record;
            }
        }
        public override System.DateTime CompletedAt {
            get {
                uint completion;
                bool achieved;

                if(SteamUserStats.GetAchievementAndUnlockTime(Id, out achieved, out completion)) {
                    return new System.DateTime(completion);
                }

                return System.DateTime.MinValue;
            }

            protected set {
                // Do nothing
            }
        }

        public SteamAchievementEntity() : base(0f, false, default(System.DateTime)) {

        }

        public override void Initialize(AchievementRecord record) {
            base.Initialize(record);

            if(SteamRecord.Stat && SteamUserStats.GetStat(SteamRecord.StatId, out float stat)) {
                Value = stat;
            }

            if(SteamUserStats.GetAchievement(Id, out bool achieved)) {
                Completed = achieved;

                if(!SteamRecord.Stat) {
                    Value = Completed ? 1f : 0f;
                }
            }
        }

        /// <summary>
        /// Only raises the value, by sending the difference as an update request. With Value 3,
        /// Set(5) adds 2 and Set(2) does nothing.
        /// </summary>
        public virtual void Set(float value) {
            if(value <= Value) {
                return;
            }
            Update(new UpdateAchievementValueRequest("", value - Value));
        }
    }
}
