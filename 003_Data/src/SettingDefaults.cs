/// <summary>
/// Default values for player settings, grouped as camera, general, audio and graphics. Every member
/// is const, so the literal is copied into each caller at build time, and a changed default needs
/// those callers rebuilt. InvertY starts true while InvertX starts false, and SensitivityX is 50
/// against 0.5 for SensitivityY. All four volumes default to 1.0, the frame rate to 60, and
/// QualityTierIndex 2 is marked as the High tier. Of the post-processing switches, only Bloom
/// starts off.
/// </summary>
public static class SettingDefaults
{
    //---------------------------------------------------------
    // Camera Defaults
    //---------------------------------------------------------
    public const bool InvertX = false;
    public const bool InvertY = true;
    public const float SensitivityX = 50.0f;
    public const float SensitivityY = 0.5f;
    public const bool CameraShake = true;
    public const bool MouseCameraToggle = false;

    //---------------------------------------------------------
    // General Defaults
    //---------------------------------------------------------
    public const bool ManualSwitchTools = false;
    public const bool ShowPlayerIndicators = true;
    public const bool ManualActions = false;
    public const int HorizontalSplitScreen = 0;
    public const int LanguageIndex = 0;

    //---------------------------------------------------------
    // Audio Defaults
    //---------------------------------------------------------
    public const float MasterVolume = 1.0f;
    public const float SfxVolume = 1.0f;
    public const float MusicVolume = 1.0f;
    public const float EnvironmentVolume = 1.0f;

    //---------------------------------------------------------
    // Graphics Defaults
    //---------------------------------------------------------
    public const int Fps = 60;
    public const bool WindowMode = false;
    public const bool VSync = false;

    // Quality Tier Defaults (High)
    public const int QualityTierIndex = 2;

    // Post-Processing Defaults
    public const bool SSAO = true;
    public const bool Bloom = false;
    public const bool ChromaticAbberation = true;
    public const bool ColorGrade = true;
    public const bool Vignette = true;
    public const bool LensDistortion = true;
}
