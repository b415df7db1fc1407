namespace World.LevelMap
{
    /// <summary>
    /// Enums shared by the level map.
    /// </summary>
    public static class Enums
    {
        /// <summary>
        /// Number of local players; each value equals its count, so a count casts straight to it.
        /// </summary>
        public enum PlayerCount
        {
            One = 1,
            Two = 2,
            Three = 3,
            Four = 4
        }
    }
}
