/*
 * Each player preference is a serialized field whose default comes from SettingDefaults or from
 * the display, read through a property and changed through a Set method. Each Set method compares
 * the new value with the stored one, assigns it, and calls the base Save only on a real change, so
 * repeated identical calls write nothing. CheckBackwardsCompatibility compares the loaded
 * savedVersion with Version and rewrites the file when they differ. The static Version,
 * FileDirectory and FileName give the stamp and location of the file.
 */
using System;
using UnityEngine;

/// <summary>
/// The player's preferences and the chosen save slot. Kept on this machine only (the local
/// directory), shared by every save slot. Every setter flags the save when its value changes; the
/// SaveManager writes it shortly after.
/// </summary>
[Serializable]
public class SettingsSave : SaveBase
{
    /// <summary>
    /// Raising this string makes every existing settings file count as out of date on its next
    /// check, which restamps and saves it.
    /// </summary>
    public static string Version => "1.0.0";
    /// <summary>
    /// The path is read through SaveManager.I on each access, so the save manager must exist before
    /// anything asks for it.
    /// </summary>
    public static string FileDirectory => SaveManager.I.LocalDirectory;
    public static string FileName => "SettingsData";

    #region Backing Fields
    /// <summary>
    /// A fresh file starts at index 0.
    /// </summary>
    [SerializeField] private int saveSlotIndex;

    /// <summary>
    /// GetDefaultResolution runs each time an instance is constructed, before any loaded value
    /// replaces the result.
    /// </summary>
    [SerializeField] private Vector2Int resolution = GetDefaultResolution();
    [SerializeField] private int qualityTierIndex = SettingDefaults.QualityTierIndex;
    [SerializeField] private int frameRate = SettingDefaults.Fps;
    [SerializeField] private bool windowMode = SettingDefaults.WindowMode;
    [SerializeField] private bool vSync = SettingDefaults.VSync;
    [SerializeField] private bool ssao = SettingDefaults.SSAO;
    [SerializeField] private bool bloom = SettingDefaults.Bloom;
    [SerializeField] private bool chromaticAbberation = SettingDefaults.ChromaticAbberation;
    [SerializeField] private bool colorGrade = SettingDefaults.ColorGrade;
    [SerializeField] private bool vignette = SettingDefaults.Vignette;
    [SerializeField] private bool lensDistortion = SettingDefaults.LensDistortion;

    [SerializeField] private float masterVolume = SettingDefaults.MasterVolume;
    [SerializeField] private float soundVolume = SettingDefaults.SfxVolume;
    [SerializeField] private float musicVolume = SettingDefaults.MusicVolume;
    [SerializeField] private float environmentVolume = SettingDefaults.EnvironmentVolume;
    [SerializeField] private bool soundMuted;
    [SerializeField] private bool musicMuted;

    /// <summary>
    /// x drives the horizontal free look speed and y the vertical one; they are on different
    /// scales.
    /// </summary>
    [SerializeField] private Vector2 cameraSensitivity = new Vector2(SettingDefaults.SensitivityX, SettingDefaults.SensitivityY);
    [SerializeField] private bool cameraInvertX = SettingDefaults.InvertX;
    [SerializeField] private bool cameraInvertY = SettingDefaults.InvertY;
    [SerializeField] private bool cameraShake = SettingDefaults.CameraShake;
    [SerializeField] private bool mouseCameraToggle = SettingDefaults.MouseCameraToggle;

    [SerializeField] private bool manualSwitchTool = SettingDefaults.ManualSwitchTools;
    [SerializeField] private bool showPlayerIndicators = SettingDefaults.ShowPlayerIndicators;
    [SerializeField] private bool manualActionsEnabled = SettingDefaults.ManualActions;
    [SerializeField] private int splitScreenPreset = SettingDefaults.HorizontalSplitScreen;
    /// <summary>
    /// The only default in this list that is not taken from SettingDefaults.
    /// </summary>
    [SerializeField] private bool rumbleEnabled = true;
    [SerializeField] private int language = SettingDefaults.LanguageIndex;
    #endregion

    #region Properties
    public int SaveSlotIndex => saveSlotIndex;

    public Vector2Int Resolution => resolution;
    public int QualityTierIndex => qualityTierIndex;
    /// <summary>
    /// Frames per second; -1 means no cap.
    /// </summary>
    public int FrameRate => frameRate;
    public bool WindowMode => windowMode;
    public bool VSync => vSync;
    public bool SSAO => ssao;
    public bool Bloom => bloom;
    public bool ChromaticAbberation => chromaticAbberation;
    public bool ColorGrade => colorGrade;
    public bool Vignette => vignette;
    public bool LensDistortion => lensDistortion;

    /// <summary>
    /// Volumes run from 0 to 1.
    /// </summary>
    public float MasterVolume => masterVolume;
    public float SoundVolume => soundVolume;
    public float MusicVolume => musicVolume;
    public float EnvironmentVolume => environmentVolume;
    /// <summary>
    /// A muted channel keeps its volume, so unmuting restores it.
    /// </summary>
    public bool SoundMuted { get => soundMuted; set => soundMuted = value; }
    /// <summary>
    /// Like SoundMuted above, this setter assigns the field directly and does not call Save. The
    /// Set methods below are the ones that save.
    /// </summary>
    public bool MusicMuted { get => musicMuted; set => musicMuted = value; }

    public Vector2 CameraSensitivity => cameraSensitivity;
    public bool CameraInvertX => cameraInvertX;
    public bool CameraInvertY => cameraInvertY;
    public bool CameraShake => cameraShake;
    public bool MouseCameraToggle => mouseCameraToggle;

    public bool ManualSwitchTool => manualSwitchTool;
    public bool ShowPlayerIndicators => showPlayerIndicators;
    public bool ManualActionsEnabled => manualActionsEnabled;
    /// <summary>
    /// 0 splits the screen vertically, 1 horizontally.
    /// </summary>
    public int SplitScreenPreset => splitScreenPreset;
    public bool RumbleEnabled => rumbleEnabled;
    /// <summary>
    /// Index into AssetData.LanguageInfoData.
    /// </summary>
    public int Language { get => language; set => language = value; }
    #endregion

    #region Constructors
    public SettingsSave() : base() { }
    public SettingsSave(bool instance) : base(instance) { }
    #endregion

    public override void CheckBackwardsCompatibility(string data = null)
    {
        // A matching stamp means there is nothing to restamp, and nothing is written.
        if (savedVersion == Version) return;

        // A fresh or older file is restamped and written with its current values.
        savedVersion = Version;
        Save();
    }

    #region Setters
    /// <summary>
    /// Like every one-line Set wrapper here, a call with the current value returns early without
    /// saving.
    /// </summary>
    public void SetSaveSlotIndex(int index) => Set(ref saveSlotIndex, index);

    /// <summary>
    /// Vector2Int equality compares both integer components exactly, so any real change is stored
    /// and saved.
    /// </summary>
    public void SetResolution(Vector2Int value)
    {
        if (resolution == value) return;
        resolution = value;
        Save();
    }

    public void SetQualityTierIndex(int value) => Set(ref qualityTierIndex, value);
    public void SetFrameRate(int value) => Set(ref frameRate, value);
    public void SetWindowMode(bool value) => Set(ref windowMode, value);
    public void SetVSync(bool value) => Set(ref vSync, value);
    public void SetSSAO(bool value) => Set(ref ssao, value);
    public void SetBloom(bool value) => Set(ref bloom, value);
    public void SetChromaticAbberation(bool value) => Set(ref chromaticAbberation, value);
    public void SetColorGrade(bool value) => Set(ref colorGrade, value);
    public void SetVignette(bool value) => Set(ref vignette, value);
    public void SetLensDistortion(bool value) => Set(ref lensDistortion, value);

    /// <summary>
    /// The clamp happens before the comparison. SetMasterVolume(1.4f) stores 1, and a later
    /// SetMasterVolume(2f) also clamps to 1, matches the stored value and saves nothing.
    /// </summary>
    public void SetMasterVolume(float value) => Set(ref masterVolume, Mathf.Clamp01(value));
    public void SetSoundVolume(float value) => Set(ref soundVolume, Mathf.Clamp01(value));
    public void SetMusicVolume(float value) => Set(ref musicVolume, Mathf.Clamp01(value));
    public void SetEnvironmentVolume(float value) => Set(ref environmentVolume, Mathf.Clamp01(value));

    /// <summary>
    /// Unity's Vector2 == treats vectors within about 1e-5 of each other as equal. A change smaller
    /// than that returns early, so it is neither stored nor saved.
    /// </summary>
    public void SetCameraSensitivity(Vector2 value)
    {
        if (cameraSensitivity == value) return;
        cameraSensitivity = value;
        Save();
    }

    /// <summary>
    /// The argument is whether the axis is inverted, not a flip request. ToggleCameraShake and
    /// SetCameraToggle likewise set their flags to the value passed in.
    /// </summary>
    public void SetCameraDirectionX(bool inverted) => Set(ref cameraInvertX, inverted);
    public void SetCameraDirectionY(bool inverted) => Set(ref cameraInvertY, inverted);
    public void ToggleCameraShake(bool enabled) => Set(ref cameraShake, enabled);
    public void SetCameraToggle(bool enabled) => Set(ref mouseCameraToggle, enabled);

    public void SetManualSwitchTool(bool value) => Set(ref manualSwitchTool, value);
    public void SetShowPlayerIndicators(bool value) => Set(ref showPlayerIndicators, value);
    public void SetManualActionsEnabled(bool value) => Set(ref manualActionsEnabled, value);
    public void SetSplitScreenPreset(int value) => Set(ref splitScreenPreset, value);
    public void SetRumbleEnabled(bool value) => Set(ref rumbleEnabled, value);
    public void SetLanguage(int value) => Set(ref language, value);

    /// <summary>
    /// There are three overloads because a ref argument must match the field's exact type. Each one
    /// compares, then assigns, then saves, so Save always sees the new value.
    /// </summary>
    private void Set(ref int field, int value)
    {
        if (field == value) return;
        field = value;
        Save();
    }

    private void Set(ref float field, float value)
    {
        // The comparison is exact, so any float difference, however small, is stored and saved.
        if (field == value) return;
        field = value;
        Save();
    }

    private void Set(ref bool field, bool value)
    {
        if (field == value) return;
        field = value;
        Save();
    }
    #endregion

    /// <summary>
    /// The largest mode the display reports, the same default the graphics settings page uses.
    /// </summary>
    private static Vector2Int GetDefaultResolution()
    {
        Resolution[] resolutions = Screen.resolutions;
        // When the display reports no modes (null or empty), the current window size is used
        // instead.
        if (resolutions == null || resolutions.Length == 0)
            return new Vector2Int(Screen.width, Screen.height);

        // The last entry of Screen.resolutions is taken. A list ending in 2560x1440, for example,
        // gives (2560, 1440).
        Resolution last = resolutions[resolutions.Length - 1];
        return new Vector2Int(last.width, last.height);
    }
}
