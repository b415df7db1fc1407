/*
 * Serializable message that names which achievement actions to trigger by Id and the amount to
 * add, one by default. Negative amounts reduce progress.
 */
using System;
using UnityEngine;

namespace Rennotra.Achievements
{
    [Serializable]
    public class UpdateAchievementValueRequest : IIdentifier
    {
        [field: SerializeField] public string Id { get; protected set; }
        [field: SerializeField] public float Value { get; protected set; }

        public UpdateAchievementValueRequest(string id, float value = 1)
        {
            Id = id;
            Value = value;
        }
    }
}
