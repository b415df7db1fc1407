/*
 * Builds an immutable view of a challenge from an authored ChallengeRecord. When a
 * ChallengeRemoteRecord is given, its difficulty, start cooldown and level list replace the local
 * values where present. The Id comes from the record's asset name. Static helpers map a boost
 * index to its price and reward multiplier.
 */
using System;

using UnityEngine;

namespace Data.Repositories
{
    public struct ChallengeEntity : IEntity
    {
        public string   Id            { get; }
        public string   Title         { get; }
        public Sprite   Sprite        { get; }
        public int      Difficulty    { get; }
        public int      StartCooldown { get; }
        public string[] Levels        { get; }
        public Reward[] Rewards       { get; }

        public ChallengeEntity(ChallengeRecord localData)
        {
            Id            = localData.name;
            Title         = localData.Title;
            Sprite        = localData.Sprite;
            Difficulty    = localData.Difficulty;
            StartCooldown = localData.StartCooldown;
            Levels        = localData.Levels;
            Rewards       = localData.Rewards;
        }

        /// <summary>
        /// A negative remote Difficulty or StartCooldown means keep the local value. Levels is
        /// replaced only when IsNullOrEmpty reports the remote array as non-empty.
        /// </summary>
        public ChallengeEntity(ChallengeRecord localData, ChallengeRemoteRecord remoteData) : this(localData)
        {
            if (remoteData.Difficulty >= 0)
                Difficulty = remoteData.Difficulty;

            if (remoteData.StartCooldown >= 0)
                StartCooldown = remoteData.StartCooldown;

            if (remoteData.Levels.IsNullOrEmpty() == false)
                Levels = remoteData.Levels;
        }


        /// <summary>
        /// Boost 0 costs 1 and boost 1 costs 2. Every other index, including negatives, costs 3.
        /// </summary>
        public static int GetBoostPrice(int boostIndex) => boostIndex switch
        {
            0 => 1,
            1 => 2,
            _ => 3
        };

        /// <summary>
        /// Any index from 3 up, and any negative index, maps to 5.
        /// </summary>
        public static float GetRewardMultiplier(int boostIndex) => boostIndex switch
        {
            0 => 1f,
            1 => 1.5f,
            2 => 2f,
            _ => 5f
        };

        /// <summary>
        /// Multiplies the multipliers of indices 1 through boostIndex and skips index 0. Index 2
        /// gives 1.5 × 2 = 3, index 3 gives 1.5 × 2 × 5 = 15, and 0 or a negative index gives 1.
        /// </summary>
        public static float GetCompoundedRewardMultiplier(int boostIndex)
        {
            float multiplier = 1f;

            for (int i = 1; i <= boostIndex; i++)
            {
                multiplier *= GetRewardMultiplier(i);
            }

            return multiplier;
        }

        /// <summary>
        /// Serializable, so reward lists can be edited in the inspector inside ChallengeRecord.
        /// </summary>
        [Serializable]
        public struct Reward
        {
            [SerializeField] private bool         _prestige;
            [SerializeField] private int          _amount;
            [SerializeField] private ResourceType _resource;

            public bool         Prestige => _prestige;
            public int          Amount   => _amount;
            public ResourceType Resource => _resource;
        }
    }
}
