using System;
using System.Collections.Generic;
using I2.Loc;
using InputManagement;
using UnityEngine;

namespace Managers
{
    /// <summary>
    /// Hands the saved settings on to the systems they drive: the audio mixer, the players' cameras
    /// and actions, the split screen, the frame rate, the quality tier and the post effects.
    /// Initialize applies everything once the level is loaded; the settings pages call the single
    /// Apply methods after changing a value.
    /// </summary>
    public class SettingsManager : MonoBehaviour
    {
        /// <summary>
        /// Global shader keywords that switch the post effects on.
        /// </summary>
        public const string SSAOKeyword = "SETTINGS_SSAO_ON";
        public const string BloomKeyword = "SETTINGS_BLOOM_ON";
        public const string ChromaticAbberationKeyword = "SETTINGS_CHROMATIC_ABERRATION_ON";
        public const string ColorGradeKeyword = "SETTINGS_COLOR_GRADE_ON";
        public const string VignetteKeyword = "SETTINGS_VIGNETTE_ON";
        public const string LensDistortionKeyword = "SETTINGS_LENS_DISTORTION_ON";

        public static SettingsManager I { get; private set; }

        private SettingsSave _settings;
        private int _appliedSplitScreenPreset = -1;
        private bool _qualityTierApplied;

        /// <summary>
        /// The settings applied; before Initialize, the SaveManager's.
        /// </summary>
        public SettingsSave Settings => _settings ?? (SaveManager.I ? SaveManager.I.Settings : null);

        public Vector2Int Resolution { get; private set; }
        public bool Windowed { get; private set; }
        public QualityTierType QualityTier { get; private set; }
        /// <summary>
        /// Frames per second asked for; -1 means no cap. Vertical sync overrides it.
        /// </summary>
        public int FrameRate { get; private set; } = SettingDefaults.Fps;
        public bool VSync { get; private set; }
        public bool SSAO { get; private set; }
        public bool Bloom { get; private set; }
        public bool ChromaticAbberation { get; private set; }
        public bool ColorGrade { get; private set; }
        public bool Vignette { get; private set; }
        public bool LensDistortion { get; private set; }

        public bool PostProcessEnabled => SSAO || Bloom || ChromaticAbberation || ColorGrade || Vignette || LensDistortion;

        private void Awake()
        {
            if (I)
            {
                Destroy(gameObject);
                return;
            }

            I = this;
        }

        private void OnDestroy()
        {
            if (I == this) I = null;
        }

        /// <summary>
        /// Applies every saved setting. Runs after the level has loaded, so the players and their
        /// cameras exist.
        /// </summary>
        public void Initialize(SettingsSave settings)
        {
            _settings = settings;
            _appliedSplitScreenPreset = -1;

            ApplyLanguage();
            ApplyAudioSettings();
            ApplyCameraSettings();
            ApplyControlsSettings();

            ApplyResolution(settings.Resolution);
            ApplyScreenMode(settings.WindowMode);
            ApplyQualityTier(settings.QualityTierIndex);
            ApplyVSync(settings.VSync);
            ApplyFrameRate(settings.FrameRate);

            ApplySSAO(settings.SSAO);
            ApplyBloom(settings.Bloom);
            ApplyChromaticAbberation(settings.ChromaticAbberation);
            ApplyColorGrade(settings.ColorGrade);
            ApplyVignette(settings.Vignette);
            ApplyLensDistortion(settings.LensDistortion);
        }

        #region Audio
        /// <summary>
        /// Sets the four mixer groups from the saved volumes; a muted channel is set to zero
        /// volume. Does nothing until the sound manager has its mixer.
        /// </summary>
        public void ApplyAudioSettings()
        {
            SettingsSave settings = Settings;
            if (settings == null || !SoundManager.I || SoundManager.I.Settings == null) return;

            var audio = SoundManager.I.Settings;
            audio.AdjustMaster(settings.MasterVolume);
            audio.AdjustSoundVolume(settings.SoundMuted ? 0f : settings.SoundVolume);
            audio.AdjustMusicVolume(settings.MusicMuted ? 0f : settings.MusicVolume);
            audio.AdjustEnvironment(settings.EnvironmentVolume);
        }
        #endregion

        #region Camera and Controls
        /// <summary>
        /// Gives every player's free look camera the saved inversion and sensitivity, and tells the
        /// cameras whether to shake.
        /// </summary>
        public void ApplyCameraSettings()
        {
            SettingsSave settings = Settings;
            if (settings == null) return;

            foreach (Player player in GetPlayers())
            {
                PlayerCameraController cameraController = player.CameraController;
                if (!cameraController) continue;

                cameraController.SetFreeLookDirectionX(settings.CameraInvertX);
                cameraController.SetFreeLookDirectionY(settings.CameraInvertY);
                cameraController.SetFreeLookSensitivity(settings.CameraSensitivity);
            }

            EventManager.Events.OnCameraShakeToggle.Invoke(settings.CameraShake);
        }

        /// <summary>
        /// Lets every player's actions read the manual action and tool switch settings again,
        /// announces a changed split screen preset and switches rumble.
        /// </summary>
        public void ApplyControlsSettings()
        {
            SettingsSave settings = Settings;
            if (settings == null) return;

            foreach (Player player in GetPlayers())
            {
                if (player.Actions != null)
                    player.Actions.ApplySettings();
            }

            if (_appliedSplitScreenPreset != settings.SplitScreenPreset)
            {
                _appliedSplitScreenPreset = settings.SplitScreenPreset;
                EventManager.Events.OnSplitScreenPresetChange.Invoke(settings.SplitScreenPreset);
            }

            if (settings.RumbleEnabled)
                InputManager.EnableRumble();
            else
                InputManager.DisableRumble();
        }

        /// <summary>
        /// Switches I2 Localization to the saved language when it knows it; an index outside the
        /// language list leaves the current language.
        /// </summary>
        private void ApplyLanguage()
        {
            SettingsSave settings = Settings;
            if (settings == null || !AssetManager.I) return;

            LanguageInfoData[] languages = AssetManager.I.Assets.LanguageInfoData;
            if (languages == null || settings.Language < 0 || settings.Language >= languages.Length) return;

            string title = languages[settings.Language].Title;
            if (!string.IsNullOrEmpty(title) && LocalizationManager.HasLanguage(title))
                LocalizationManager.CurrentLanguage = title;
        }

        private static IEnumerable<Player> GetPlayers()
        {
            if (!LevelManager.I || !LevelManager.I.CurrentLevel)
                return Array.Empty<Player>();

            return LevelManager.I.CurrentLevel.Players;
        }
        #endregion

        #region Display
        /// <summary>
        /// Sets the screen to the resolution; a size that is not positive falls back to the
        /// display's current resolution.
        /// </summary>
        public void ApplyResolution(Vector2Int resolution)
        {
            if (resolution.x <= 0 || resolution.y <= 0)
                resolution = new Vector2Int(Screen.currentResolution.width, Screen.currentResolution.height);

            Resolution = resolution;
            Screen.SetResolution(resolution.x, resolution.y, !Windowed);
        }

        public void ApplyScreenMode(bool windowed)
        {
            Windowed = windowed;
            Screen.fullScreen = !windowed;
        }

        /// <summary>
        /// The index is clamped to the tiers that exist; a change raises QualityChanged and
        /// GraphicsQualityChanged.
        /// </summary>
        public void ApplyQualityTier(int qualityTierIndex)
        {
            int tierCount = Enum.GetValues(typeof(QualityTierType)).Length;
            QualityTierType tier = (QualityTierType)Mathf.Clamp(qualityTierIndex, 0, tierCount - 1);

            if (_qualityTierApplied && tier == QualityTier) return;

            _qualityTierApplied = true;
            QualityTier = tier;
            EventManager.Events.QualityChanged.Invoke();
            EventManager.Events.GraphicsQualityChanged.Invoke();
        }

        public void ApplyFrameRate(int frameRate)
        {
            FrameRate = frameRate;
            UpdateTargetFrameRate();
        }

        /// <summary>
        /// With vertical sync the display sets the pace, so the frame rate cap is lifted.
        /// </summary>
        public void ApplyVSync(bool enabled)
        {
            VSync = enabled;
            UpdateTargetFrameRate();
        }

        private void UpdateTargetFrameRate()
        {
            Application.targetFrameRate = VSync || FrameRate <= 0 ? -1 : FrameRate;
        }
        #endregion

        #region Post Effects
        public void ApplySSAO(bool enabled)
        {
            SSAO = enabled;
            ApplyPostEffect(SSAOKeyword, enabled);
        }

        public void ApplyBloom(bool enabled)
        {
            Bloom = enabled;
            ApplyPostEffect(BloomKeyword, enabled);
        }

        public void ApplyChromaticAbberation(bool enabled)
        {
            ChromaticAbberation = enabled;
            ApplyPostEffect(ChromaticAbberationKeyword, enabled);
        }

        public void ApplyColorGrade(bool enabled)
        {
            ColorGrade = enabled;
            ApplyPostEffect(ColorGradeKeyword, enabled);
        }

        public void ApplyVignette(bool enabled)
        {
            Vignette = enabled;
            ApplyPostEffect(VignetteKeyword, enabled);
        }

        public void ApplyLensDistortion(bool enabled)
        {
            LensDistortion = enabled;
            ApplyPostEffect(LensDistortionKeyword, enabled);
        }

        /// <summary>
        /// Switches the effect's global keyword and reports whether any post effect is still on.
        /// </summary>
        private void ApplyPostEffect(string keyword, bool enabled)
        {
            if (enabled)
                Shader.EnableKeyword(keyword);
            else
                Shader.DisableKeyword(keyword);

            EventManager.Events.PostProcessChange.Invoke(PostProcessEnabled);
        }
        #endregion
    }
}
