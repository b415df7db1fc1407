using UnityEngine;

/// <summary>
/// Reference resolutions the UI is laid out for, one per screen orientation.
/// </summary>
public static class ScreenOrientations
{
    public static readonly Vector2 LandscapeSize = new Vector2(1920f, 1080f);
    public static readonly Vector2 PortraitSize = new Vector2(1080f, 1920f);
}
