/*
 * Binds the general settings panel's sensitivity slider, toggles and language options to the
 * settings save. Initialize fills in the language names, loads saved values into the controls and
 * only then subscribes the handlers, so loading is not treated as a user change. Each handler
 * compares its control with Save and, when they differ, goes through the base OnFieldChanged. That
 * call runs ApplySettings, which writes every control of this panel to Save and pushes the audio,
 * camera and control settings to SettingsManager. HasChanges reports whether the controls differ
 * from the defaults, and SetToDefaults puts the controls back to them.
 */
using System;
using System.Globalization;
using I2.Loc;
using Managers;
using TMPro;
using UI.Elements.Selectable;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.Screens.MainMenuScreen
{
    public class SettingsGeneralModule : SettingsModule
    {
        [SerializeField]
        private SelectableOptions qualityTiers;

        [Space]
        [SerializeField]
        private SelectableOptions languages;

        [SerializeField]
        private TextMeshProUGUI languageText;

        [Space]
        [SerializeField]
        private Slider cameraSensitivity;

        [SerializeField]
        private TextMeshProUGUI cameraSensitivityText;

        [Space]
        [SerializeField]
        private Toggle invertYAxis;

        [SerializeField]
        private Toggle invertXAxis;

        [SerializeField]
        private Toggle cameraShake;

        [Space]
        [SerializeField]
        private Toggle manualSwitchTool;

        [SerializeField]
        private Toggle showPlayerIndicators;

        [SerializeField]
        private Toggle manualActions;

        [SerializeField]
        private Toggle mouseCameraToggle;

        [Space]
        [SerializeField]
        private Toggle horizontalSplitScreen;

        /// <summary>
        /// One slider drives both axes: its 0..1 position maps to 30..100 for X and to 0.3..1 for
        /// Y, and to 1..10 for the label. At the midpoint the label shows 5.5, X is 65 and Y is
        /// 0.65.
        /// </summary>
        private const float SensitivityMinX = 30;
        private const float SensitivityMaxX = 100;
        private const float SensitivityMinY = 0.3f;
        private const float SensitivityMaxY = 1;

        public override void Initialize(SettingsScreen settingsScreen)
        {
            SettingsScreen = settingsScreen;

            // The option texts must be in place before SetSavedValues selects the saved language
            // index.
            languages.OverrideOptionTexts(AssetManager.I.Assets.GetLanguageStrings());

            SetSavedValues();

            // Listeners are added after SetSavedValues, so filling the controls from Save does not
            // run the handlers and save again.
            cameraSensitivity.onValueChanged.AddListener(OnCameraSensitivityChanged);
            invertYAxis.onValueChanged.AddListener(OnInvertYAxisChanged);
            invertXAxis.onValueChanged.AddListener(OnInvertXAxisChanged);
            cameraShake.onValueChanged.AddListener(OnCameraShakeChanged);

            manualSwitchTool.onValueChanged.AddListener(OnManualSwitchToolChanged);
            showPlayerIndicators.onValueChanged.AddListener(OnShowPlayerIndicatorsChanged);
            manualActions.onValueChanged.AddListener(OnManualActionsChanged);
            horizontalSplitScreen.onValueChanged.AddListener(OnHorizontalSplitScreenChanged);

            languages.onOptionChanged.AddListener(OnLanguageChanged);
            mouseCameraToggle.onValueChanged.AddListener(OnMouseCameraToggle);
        }

        public override void ApplySettings()
        {
            SettingsManager.I.ApplyAudioSettings();

            var sensitivityX = Mathf.Lerp(SensitivityMinX, SensitivityMaxX, cameraSensitivity.normalizedValue);
            var sensitivityY = Mathf.Lerp(SensitivityMinY, SensitivityMaxY, cameraSensitivity.normalizedValue);

            var sensitivity = new Vector2(sensitivityX, sensitivityY);

            var invertXValue = invertXAxis.isOn;
            var invertYValue = invertYAxis.isOn;

            // Camera values are written to Save before ApplyCameraSettings, which is passed
            // nothing; the control values below follow the same order before
            // ApplyControlsSettings.
            Save.SetCameraSensitivity(sensitivity);
            Save.SetCameraDirectionX(invertXValue);
            Save.SetCameraDirectionY(invertYValue);
            Save.ToggleCameraShake(cameraShake.isOn);

            SettingsManager.I.ApplyCameraSettings();

            var manualSwitchToolValue = manualSwitchTool.isOn;
            var showPlayerIndicatorsValue = showPlayerIndicators.isOn;
            var manualActionsValue = manualActions.isOn;

            Save.SetManualSwitchTool(manualSwitchToolValue);
            Save.SetShowPlayerIndicators(showPlayerIndicatorsValue);
            Save.SetManualActionsEnabled(manualActionsValue);
            // Split screen is stored as an int preset: 1 when the horizontal toggle is on, 0
            // otherwise. SetSavedValues and the handler treat only 1 as horizontal.
            Save.SetSplitScreenPreset(horizontalSplitScreen.isOn ? 1 : 0);

            SettingsManager.I.ApplyControlsSettings();

            // Language is stored as the selected option index, the same index OnLanguageChanged
            // uses to look up LanguageInfoData.
            Save.SetLanguage(languages.SelectedOptionIndex);
            Save.SetCameraToggle(mouseCameraToggle.isOn);
        }

        public override void SetToDefaults()
        {
            // The default X sensitivity is turned back into a slider position; a default of 65
            // gives 0.5 and the label 5.5. InverseLerp clamps, so a default outside 30..100 pins
            // the slider to one end.
            var percentage = Mathf.InverseLerp(SensitivityMinX, SensitivityMaxX, SettingDefaults.SensitivityX);
            var value = Mathf.Lerp(1, 10, percentage);

            // Setting normalizedValue or isOn raises the control's change event when the value
            // differs. Each changed control therefore runs its handler, which compares it with
            // Save and applies and saves through OnFieldChanged.
            cameraSensitivity.normalizedValue = percentage;
            cameraSensitivityText.text = value.ToString("f1", CultureInfo.InvariantCulture);
            invertXAxis.isOn = false;
            invertYAxis.isOn = true;
            cameraShake.isOn = true;
            SettingsManager.I.ApplyCameraSettings();

            manualSwitchTool.isOn = false;
            showPlayerIndicators.isOn = true;
            manualActions.isOn = false;
            horizontalSplitScreen.isOn = false;

            // Index 0 is taken as the default language, matching the check in HasChanges.
            languages.SelectOption(0);
            mouseCameraToggle.isOn = false;

            SettingsScreen.UpdateControlsOverlayText(false);
        }

        /// <summary>
        /// Compares the controls with the defaults, not with Save: a toggle away from its fixed
        /// default state, or a language other than index 0, returns true at once.
        /// </summary>
        public override bool HasChanges()
        {
            if (invertXAxis.isOn)
            {
                return true;
            }

            if (invertYAxis.isOn == false)
            {
                return true;
            }

            if (cameraShake.isOn == false)
            {
                return true;
            }

            if (manualSwitchTool.isOn)
            {
                return true;
            }

            if (showPlayerIndicators.isOn == false)
            {
                return true;
            }

            if (manualActions.isOn)
            {
                return true;
            }

            if (horizontalSplitScreen.isOn)
            {
                return true;
            }

            if (languages.SelectedOptionIndex != 0)
            {
                return true;
            }

            if (mouseCameraToggle.isOn)
            {
                return true;
            }

            // Sensitivity is compared through the one-decimal label, so any slider position whose
            // text rounds to the default's text counts as unchanged.
            var percentage = Mathf.InverseLerp(SensitivityMinX, SensitivityMaxX, SettingDefaults.SensitivityX);
            var value = Mathf.Lerp(1, 10, percentage);

            return cameraSensitivityText.text != value.ToString("f1", CultureInfo.InvariantCulture);
        }

        public override void SetSavedValues()
        {
            // Only the X component is read. The slider position comes from X, and Y is recomputed
            // from that position on apply. A saved X of 30 or below gives position 0 and the label
            // 1.0.
            var currentSens = Save.CameraSensitivity.x;

            var xPercentage = Mathf.InverseLerp(SensitivityMinX, SensitivityMaxX, currentSens);

            var value = Mathf.Lerp(1, 10, xPercentage);

            cameraSensitivity.normalizedValue = xPercentage;

            cameraSensitivityText.text = value.ToString("f1", CultureInfo.InvariantCulture);
            invertXAxis.isOn = Save.CameraInvertX;
            invertYAxis.isOn = Save.CameraInvertY;

            cameraShake.isOn = Save.CameraShake;

            manualSwitchTool.isOn = Save.ManualSwitchTool;
            showPlayerIndicators.isOn = Save.ShowPlayerIndicators;
            manualActions.isOn = Save.ManualActionsEnabled;
            horizontalSplitScreen.isOn = Save.SplitScreenPreset == 1;
            mouseCameraToggle.isOn = Save.MouseCameraToggle;

            // A negative saved language is treated as index 0.
            languages.SelectOption(Save.Language < 0 ? 0 : Save.Language);
        }

        /// <summary>
        /// The float argument is unused; normalizedValue is read instead, so the same 0..1 mapping
        /// as ApplySettings applies. The change test compares the whole Vector2 with Save, matching
        /// what ApplySettings would store.
        /// </summary>
        private void OnCameraSensitivityChanged(float sensitivitySliderValue)
        {
            var value = Mathf.Lerp(1, 10, cameraSensitivity.normalizedValue);

            cameraSensitivityText.text = value.ToString("f1", CultureInfo.InvariantCulture);

            var sensitivityX = Mathf.Lerp(SensitivityMinX, SensitivityMaxX, cameraSensitivity.normalizedValue);
            var sensitivityY = Mathf.Lerp(SensitivityMinY, SensitivityMaxY, cameraSensitivity.normalizedValue);

            var sensitivity = new Vector2(sensitivityX, sensitivityY);

            OnFieldChanged(Save.CameraSensitivity != sensitivity);
        }

        /// <summary>
        /// Each toggle handler reports a change only when the new state differs from Save, so
        /// switching a toggle back to its saved state does nothing.
        /// </summary>
        private void OnInvertXAxisChanged(bool invertXAxisValue) =>
            OnFieldChanged(Save.CameraInvertX != invertXAxisValue);

        private void OnInvertYAxisChanged(bool invertYAxisValue) =>
            OnFieldChanged(Save.CameraInvertY != invertYAxisValue);

        private void OnManualSwitchToolChanged(bool manualSwitchToolValue) =>
            OnFieldChanged(Save.ManualSwitchTool != manualSwitchToolValue);

        private void OnShowPlayerIndicatorsChanged(bool showPlayerIndicatorsValue) =>
            OnFieldChanged(Save.ShowPlayerIndicators != showPlayerIndicatorsValue);

        private void OnManualActionsChanged(bool manualActionsValue) =>
            OnFieldChanged(Save.ManualActionsEnabled != manualActionsValue);

        private void OnMouseCameraToggle(bool mouseCameraValue) =>
            OnFieldChanged(Save.MouseCameraToggle != mouseCameraValue);

        private void OnCameraShakeChanged(bool value) => OnFieldChanged(value != Save.CameraShake);
        /// <summary>
        /// The horizontal toggle is matched against preset 1, as in ApplySettings.
        /// </summary>
        private void OnHorizontalSplitScreenChanged(bool value) => OnFieldChanged(value != (Save.SplitScreenPreset == 1));

        /// <summary>
        /// The index selects an entry in LanguageInfoData. The localization library's current
        /// language switches at once, but only if the library knows that entry's Title; an unknown
        /// title leaves the UI language as it is, while the index is still applied and saved.
        /// </summary>
        private void OnLanguageChanged(int language)
        {
            var languageInfo = AssetManager.I.Assets.LanguageInfoData[language];
            if (LocalizationManager.HasLanguage(languageInfo.Title))
                LocalizationManager.CurrentLanguage = languageInfo.Title;

            OnFieldChanged(!Save.Language.Equals(language));
        }

        private void OnQualityTierChanged(int qualityTier)
        {
        }

        /// <summary>
        /// Removes handlers that Initialize added to the controls.
        /// </summary>
        private void OnDestroy()
        {
            cameraSensitivity.onValueChanged.RemoveListener(OnCameraSensitivityChanged);
            invertYAxis.onValueChanged.RemoveListener(OnInvertYAxisChanged);
            invertXAxis.onValueChanged.RemoveListener(OnInvertXAxisChanged);
            cameraShake.onValueChanged.RemoveListener(OnCameraShakeChanged);

            manualSwitchTool.onValueChanged.RemoveListener(OnManualSwitchToolChanged);
            showPlayerIndicators.onValueChanged.RemoveListener(OnShowPlayerIndicatorsChanged);
            manualActions.onValueChanged.RemoveListener(OnManualActionsChanged);
            horizontalSplitScreen.onValueChanged.RemoveListener(OnHorizontalSplitScreenChanged);
            
            languages.onOptionChanged.RemoveListener(OnLanguageChanged);
        }
    }
}
