namespace Pawns.Behaviours
{
    /// <summary>
    /// Behaviour when patrol waypoints finished.
    /// </summary>
    public enum PatrolType
    {
        /// <summary>
        /// AI won't patrol again if they reached last waypoint.
        /// </summary>
        Once,

        /// <summary>
        /// Go to first waypoint after reaching last position.
        /// </summary>
        Looping,

        /// <summary>
        /// Go back to starting waypoint after reaching last position.
        /// </summary>
        PingPong
    }
}
