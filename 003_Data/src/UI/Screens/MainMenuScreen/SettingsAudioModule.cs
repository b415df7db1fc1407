/*
 * Binds four volume sliders (master, effects, music and environment) to the saved audio settings
 * and shows each one as a percentage label. The sliders are loaded from Save before their
 * listeners are attached. After that, every change relabels the slider, tells OnFieldChanged
 * whether the value differs from the saved one and adjusts SoundManager live. ApplySettings writes
 * the slider values to Save, while HasChanges compares them against the defaults.
 */
using Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.MainMenuScreen
{
    public class SettingsAudioModule : SettingsModule
    {
        [SerializeField] private Slider masterVolume;
        [SerializeField] private TextMeshProUGUI masterVolumeText;
        [SerializeField] private Slider sfxVolume;
        [SerializeField] private TextMeshProUGUI sfxVolumeText;
        [SerializeField] private Slider musicVolume;
        [SerializeField] private TextMeshProUGUI musicVolumeText;
        [SerializeField] private Slider environmentVolume;
        [SerializeField] private TextMeshProUGUI environmentVolumeText;
        
        public override void Initialize(SettingsScreen settingsScreen)
        {
            SettingsScreen = settingsScreen;
            // Loaded before any listener exists, so these assignments run no handlers, and the
            // labels are therefore set by hand below.
            SetSavedValues();

            masterVolume.onValueChanged.AddListener(OnMasterVolumeChanged);
            sfxVolume.onValueChanged.AddListener(OnSFXVolumeChanged);
            musicVolume.onValueChanged.AddListener(OnMusicVolumeChanged);
            environmentVolume.onValueChanged.AddListener(OnEnvironmentVolumeChanged);

            // Scales the slider value to a whole percent; for example, 0.756 becomes 75.6, which
            // formats as 76 and is shown as 76%.
            string result = (masterVolume.value * 100).ToString("0");
            masterVolumeText.text = result + "%";
            
            result = (sfxVolume.value * 100).ToString("0");
            sfxVolumeText.text = result + "%";
            
            result = (musicVolume.value * 100).ToString("0");
            musicVolumeText.text = result + "%";
            
            result = (environmentVolume.value * 100).ToString("0");
            environmentVolumeText.text = result + "%";
        }
        
        public override void ApplySettings()
        {
            // Persists the current slider values, then lets SettingsManager apply the audio
            // settings.
            Save.SetMasterVolume(masterVolume.value);
            Save.SetSoundVolume(sfxVolume.value);
            Save.SetMusicVolume(musicVolume.value);
            Save.SetEnvironmentVolume(environmentVolume.value);
            
            SettingsManager.I.ApplyAudioSettings();
        }

        public override void SetToDefaults()
        {
            // With the listeners attached, each assignment that moves a slider runs its handler,
            // which updates the label, the change flag and the live volume.
            masterVolume.value = SettingDefaults.MasterVolume;
            sfxVolume.value = SettingDefaults.SfxVolume;
            musicVolume.value = SettingDefaults.MusicVolume;
            environmentVolume.value = SettingDefaults.EnvironmentVolume;
            
            SettingsManager.I.ApplyAudioSettings();
            
            SettingsScreen.UpdateControlsOverlayText(false, false);
        }

        /// <summary>
        /// After Initialize the listeners are attached, so any slider these assignments move runs
        /// its handler, which compares the new value against Save.
        /// </summary>
        public override void SetSavedValues()
        {
            masterVolume.value = Save.MasterVolume;
            sfxVolume.value = Save.SoundVolume;
            musicVolume.value = Save.MusicVolume;
            environmentVolume.value = Save.EnvironmentVolume;
        }

        private void OnDestroy()
        {
            // Detaches the handlers that Initialize added.
            masterVolume.onValueChanged.RemoveListener(OnMasterVolumeChanged);
            sfxVolume.onValueChanged.RemoveListener(OnSFXVolumeChanged);
            musicVolume.onValueChanged.RemoveListener(OnMusicVolumeChanged);
            environmentVolume.onValueChanged.RemoveListener(OnEnvironmentVolumeChanged);
        }

        private void OnMasterVolumeChanged(float masterVolumeValue)
        {
            string result = (masterVolumeValue * 100).ToString("0");
            masterVolumeText.text = result + "%";
            
            // The change is judged against the saved value with Mathf.Approximately, so tiny float
            // differences don't count as a change.
            bool changed = !Mathf.Approximately(Save.MasterVolume, masterVolumeValue);
            OnFieldChanged(changed);
            
            // Applies the volume live, before ApplySettings saves it.
            SoundManager.I.Settings.AdjustMaster(masterVolume.value);
        }

        private void OnSFXVolumeChanged(float sfxVolumeValue)
        {
            string result = (sfxVolumeValue * 100).ToString("0");
            sfxVolumeText.text = result + "%";
            
            bool changed = !Mathf.Approximately(Save.SoundVolume, sfxVolumeValue);
            OnFieldChanged(changed);

            SoundManager.I.Settings.AdjustSoundVolume(sfxVolume.value);
        }

        private void OnMusicVolumeChanged(float musicVolumeValue)
        {
            string result = (musicVolumeValue * 100).ToString("0");
            musicVolumeText.text = result + "%";
            
            bool changed = !Mathf.Approximately(Save.MusicVolume, musicVolumeValue);
            OnFieldChanged(changed);
            
            SoundManager.I.Settings.AdjustMusicVolume(musicVolume.value);
        }

        private void OnEnvironmentVolumeChanged(float environmentVolumeValue)
        {
            string result = (environmentVolumeValue * 100).ToString("0");
            environmentVolumeText.text = result + "%";
            
            bool changed = !Mathf.Approximately(Save.EnvironmentVolume, environmentVolumeValue);
            OnFieldChanged(changed);
            
            SoundManager.I.Settings.AdjustEnvironment(environmentVolume.value);
        }

        public override bool HasChanges()
        {
            // Compares against the defaults rather than the saved values, using exact float
            // equality; any slider off its default returns true.
            if (masterVolume.value != SettingDefaults.MasterVolume)
            {
                return true;
            }
            
            if (sfxVolume.value != SettingDefaults.SfxVolume)
            {
                return true;
            }
            
            if (musicVolume.value != SettingDefaults.MusicVolume)
            {
                return true;
            }
            
            if (environmentVolume.value != SettingDefaults.EnvironmentVolume)
            {
                return true;
            }

            return false;
        }
    }
}
