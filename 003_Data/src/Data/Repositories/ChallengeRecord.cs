/*
 * Holds the authored definition of a challenge: title, sprite, difficulty, start cooldown, level
 * keys and rewards. Its Id is the asset name, which ChallengeRepository uses as the cache key and
 * to match remote overrides.
 */
using System;

using UnityEngine;

namespace Data.Repositories
{
    [CreateAssetMenu(fileName = "ChallengeNew", menuName = "Records/Challenge", order = 0)]
    public sealed class ChallengeRecord : ScriptableObject
    {
        [Space]
        [SerializeField] private string title;
        [SerializeField] private Sprite sprite;
        /// <summary>
        /// The 1–7 range applies only to inspector editing. A remote override can set any
        /// non-negative value.
        /// </summary>
        [SerializeField, Range(1, 7)] private int difficulty;
        [Space]
        [SerializeField] private int startCooldown = 60;
        [Space]
        [SerializeField] private string[] levels;
        [Space]
        [SerializeField] private ChallengeEntity.Reward[] rewards;
        public string              Id            => name;
        public string              Title         => title;
        public Sprite              Sprite        => sprite;
        public int                 Difficulty    => difficulty;
        public int                 StartCooldown => startCooldown;
        public string[]            Levels        => levels;
        public ChallengeEntity.Reward[] Rewards => rewards;
    }
}
