/*
 * Holds remote override values for one challenge, deserialized by Newtonsoft.Json through its
 * constructor.
 */
using System;

using Newtonsoft.Json;

namespace Data.Repositories
{
    [Serializable]
    public readonly struct ChallengeRemoteRecord
    {
        public string   Id            { get; }
        public int      StartCooldown { get; }
        public int      Difficulty    { get; }
        public string[] Levels        { get; }

        /// <summary>
        /// Json.NET matches constructor parameters to JSON property names, so the keys k, s, d and
        /// l fill Id, StartCooldown, Difficulty and Levels.
        /// </summary>
        [JsonConstructor]
        public ChallengeRemoteRecord(string k, int s, int d, string[] l)
        {
            Id            = k;
            StartCooldown = s;
            Difficulty    = d;
            Levels        = l;
        }
    }
}
