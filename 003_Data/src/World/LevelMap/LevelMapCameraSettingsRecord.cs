/*
 * Stores one camera Profile per Enums.PlayerCount value as an asset. Each profile holds the
 * minimum, maximum and default orthographic size, follow offset Z and far clip plane, plus a fixed
 * near clip plane; the serialized base class allows the dictionary to be edited.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace World.LevelMap
{
    [CreateAssetMenu(menuName = "TWBT/Level Map Camera Settings Record")]
    public class LevelMapCameraSettingsRecord : SerializedScriptableObject
    {
        public class Profile
        {
            public float OrthoSizeMin { get; set; }
            public float OrthoSizeMax { get; set; }
            public float OrthoSizeDefault { get; set; }

            public float FollowOffsetZMin { get; set; }
            public float FollowOffsetZMax { get; set; }
            public float FollowOffsetZDefault { get; set; }

            public float FarClipPlaneMin { get; set; }
            public float FarClipPlaneMax { get; set; }
            public float FarClipPlaneDefault { get; set; }

            public float NearClipPlane { get; set; }
        }

        [SerializeField]
        private Dictionary<Enums.PlayerCount, Profile> profiles = new Dictionary<Enums.PlayerCount, Profile>();

        /// <summary>
        /// The indexer throws KeyNotFoundException when no profile was authored for the given
        /// count.
        /// </summary>
        public Profile GetProfile(Enums.PlayerCount playerCount) => profiles[playerCount];
    }
}
