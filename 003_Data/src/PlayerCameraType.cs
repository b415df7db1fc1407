/// <summary>
/// The virtual cameras a player camera rig can switch between. The names also name the camera
/// blends, so they must match the blend settings.
/// </summary>
public enum PlayerCameraType
{
    None,
    FreeLook,
    MainMenu,
    Fishing,
    LevelMap,
    Respawn,
    Watch,
    TutorialRocket
}
