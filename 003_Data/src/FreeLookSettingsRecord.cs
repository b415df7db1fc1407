using System;
using UnityEngine;

/// <summary>
/// Free look camera framing (field of view and the height and radius of the three rigs) for each
/// local player count, so split screen can frame the player differently.
/// </summary>
[CreateAssetMenu(fileName = "FreeLookSettings", menuName = "Data/Free Look Settings", order = 3)]
public class FreeLookSettingsRecord : ScriptableObject
{
    [Serializable]
    public struct Settings
    {
        [SerializeField] private float fov;
        [SerializeField] private float topRigHeight;
        [SerializeField] private float topRigRadius;
        [SerializeField] private float middleRigHeight;
        [SerializeField] private float middleRigRadius;
        [SerializeField] private float bottomRigHeight;
        [SerializeField] private float bottomRigRadius;

        public Settings(float fov, float topRigHeight, float topRigRadius, float middleRigHeight,
            float middleRigRadius, float bottomRigHeight, float bottomRigRadius)
        {
            this.fov = fov;
            this.topRigHeight = topRigHeight;
            this.topRigRadius = topRigRadius;
            this.middleRigHeight = middleRigHeight;
            this.middleRigRadius = middleRigRadius;
            this.bottomRigHeight = bottomRigHeight;
            this.bottomRigRadius = bottomRigRadius;
        }

        public float FOV => fov;
        public float TopRigHeight => topRigHeight;
        public float TopRigRadius => topRigRadius;
        public float MiddleRigHeight => middleRigHeight;
        public float MiddleRigRadius => middleRigRadius;
        public float BottomRigHeight => bottomRigHeight;
        public float BottomRigRadius => bottomRigRadius;
    }

    /// <summary>
    /// Entry i is for i + 1 players; player counts past the last entry use the last entry.
    /// </summary>
    [SerializeField] private Settings[] playerCountSettings =
    {
        new Settings(40f, 4.5f, 1.75f, 2.5f, 3f, 0.4f, 1.3f)
    };

    public float GetFOV(int playerCount) => Get(playerCount).FOV;
    public float GetTopRigHeight(int playerCount) => Get(playerCount).TopRigHeight;
    public float GetTopRigRadius(int playerCount) => Get(playerCount).TopRigRadius;
    public float GetMiddleRigHeight(int playerCount) => Get(playerCount).MiddleRigHeight;
    public float GetMiddleRigRadius(int playerCount) => Get(playerCount).MiddleRigRadius;
    public float GetBottomRigHeight(int playerCount) => Get(playerCount).BottomRigHeight;
    public float GetBottomRigRadius(int playerCount) => Get(playerCount).BottomRigRadius;

    /// <summary>
    /// Counts below one use the first entry. Throws when the record has no entries.
    /// </summary>
    private Settings Get(int playerCount)
    {
        if (playerCountSettings == null || playerCountSettings.Length == 0)
            throw new InvalidOperationException($"Free look settings '{name}' have no entries");

        return playerCountSettings[Mathf.Clamp(playerCount - 1, 0, playerCountSettings.Length - 1)];
    }
}
