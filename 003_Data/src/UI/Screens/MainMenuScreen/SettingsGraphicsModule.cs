/*
 * Binds the graphics settings panel to the settings save and SettingsManager. Initialize builds
 * the resolution list from the resolutions Unity reports, fills the preset names from
 * QualityTierType, sets the frame-rate slider range and loads saved values, and only then
 * subscribes the handlers. Each handler compares its control with Save and, on a difference, goes
 * through the base OnFieldChanged, which runs ApplySettings: every value is written to Save and
 * passed to the matching SettingsManager call. The vSync state decides whether the frame-rate
 * slider is shown and how controller navigation skips it. The resolution list is rebuilt when
 * window mode toggles and each time the screen opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using Managers;
using TMPro;
using UI.Elements.Selectable;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.Screens.MainMenuScreen
{
    public class SettingsGraphicsModule : SettingsModule
    {
        [SerializeField]
        private SelectableOptions resolution;

        [SerializeField]
        private SelectableOptions graphicsPreset;

        [SerializeField]
        private Toggle windowModeToggle;

        [SerializeField]
        private Toggle ssaoToggle;

        [SerializeField]
        private Toggle bloomToggle;

        [SerializeField]
        private Toggle chromaticAbberationToggle;

        [SerializeField]
        private Toggle colorGradeToggle;

        [SerializeField]
        private Toggle vignettaToggle;

        [SerializeField]
        private Toggle lensDistortionToggle;

        [SerializeField]
        private Toggle vSyncToggle;

        [SerializeField]
        private Slider frameRateSlider;

        [SerializeField]
        private Localize frameRateLocalizer;

        [SerializeField]
        private TextMeshProUGUI frameRateText;

        /// <summary>
        /// Rates the slider steps through; the slider value is an index into this array. An entry
        /// of -1 shows localized text instead of a number.
        /// </summary>
        [SerializeField]
        private int[] frameRates = {30, 60, 90, 120};

        /// <summary>
        /// Kept parallel to the resolution option texts: option index i maps to entry i, whose
        /// Value is the width and height that are saved and applied.
        /// </summary>
        private readonly List<KeyValuePair<string, Vector2Int>> _resolutions = new List<KeyValuePair<string, Vector2Int>>();
        /// <summary>
        /// Preset option texts are the QualityTierType names in declaration order, so the selected
        /// option index is used directly as the quality tier index.
        /// </summary>
        private readonly string[] _graphicPresetTexts = Enum.GetNames(typeof(QualityTierType));

        public override void Initialize(SettingsScreen settingsScreen)
        {
            SettingsScreen = settingsScreen;

            // Has to run before SetSavedValues, which looks up the saved resolution in
            // _resolutions.
            resolution.OverrideOptionTexts(GetResolutionTexts());

            graphicsPreset.OverrideOptionTexts(_graphicPresetTexts);

            // The slider range must be set before SetSavedValues assigns the saved index;
            // otherwise the index would be clamped to the slider's previous range.
            SetupFrameRate();

            SetSavedValues();

            // Handlers are subscribed after the saved values are loaded, so loading does not apply
            // and save again.
            vSyncToggle.onValueChanged.AddListener(OnVsyncChanged);

            resolution.AddOptionChangedListener(OnResolutionChanged);
            graphicsPreset.AddOptionChangedListener(OnGraphicPresetChanged);
            
            frameRateSlider.onValueChanged.AddListener(OnFrameRateChanged);

            windowModeToggle.onValueChanged.AddListener(OnWindowModeChange);
            ssaoToggle.onValueChanged.AddListener(OnSSAOChange);
            bloomToggle.onValueChanged.AddListener(OnBloomChange);
            chromaticAbberationToggle.onValueChanged.AddListener(OnChromaticAbberationChange);
            colorGradeToggle.onValueChanged.AddListener(OnColorGradeChange);
            vignettaToggle.onValueChanged.AddListener(OnVignetteChange);
            lensDistortionToggle.onValueChanged.AddListener(OnLensDistortionChange);
            SettingsScreen.OnOpened.AddListener(OnSettingsScreenOpened);
        }

        private void SetupFrameRate()
        {
            // Whole-number steps from 0 to the last index; with four rates the slider takes the
            // values 0, 1, 2 and 3.
            frameRateSlider.wholeNumbers = true;
            frameRateSlider.minValue = 0;
            frameRateSlider.maxValue = frameRates.Length - 1;
        }

        public override void ApplySettings()
        {
            // The selected option index is used directly on _resolutions, so the list must stay
            // aligned with the option texts.
            var resolutionValue = _resolutions[resolution.SelectedOptionIndex].Value;
            Save.SetResolution(resolutionValue);
            SettingsManager.I.ApplyResolution(resolutionValue);

            var qualitySetting = graphicsPreset.SelectedOptionIndex;
            Save.SetQualityTierIndex(qualitySetting);
            SettingsManager.I.ApplyQualityTier(qualitySetting);

            var frameRateValue = GetFrameRate();
            Save.SetFrameRate(frameRateValue);
            SettingsManager.I.ApplyFrameRate(frameRateValue);

            var windowModeValue = windowModeToggle.isOn;
            Save.SetWindowMode(windowModeValue);
            SettingsManager.I.ApplyScreenMode(windowModeValue);

            var ssaoValue = ssaoToggle.isOn;
            Save.SetSSAO(ssaoValue);
            SettingsManager.I.ApplySSAO(ssaoValue);

            var bloomValue = bloomToggle.isOn;
            Save.SetBloom(bloomValue);
            SettingsManager.I.ApplyBloom(bloomValue);

            var chromaticValue = chromaticAbberationToggle.isOn;
            Save.SetChromaticAbberation(chromaticValue);
            SettingsManager.I.ApplyChromaticAbberation(chromaticValue);

            var colorGradeValue = colorGradeToggle.isOn;
            Save.SetColorGrade(colorGradeValue);
            SettingsManager.I.ApplyColorGrade(colorGradeValue);

            var vignetteValue = vignettaToggle.isOn;
            Save.SetVignette(vignetteValue);
            SettingsManager.I.ApplyVignette(vignetteValue);

            var lensDistortionValue = lensDistortionToggle.isOn;
            Save.SetLensDistortion(lensDistortionValue);
            SettingsManager.I.ApplyLensDistortion(lensDistortionValue);

            // vSync is applied last. The frame-rate slider is hidden while vSync is on, and
            // AdjustNavigation then routes navigation around it.
            var vSyncValue = vSyncToggle.isOn;
            Save.SetVSync(vSyncValue);
            SettingsManager.I.ApplyVSync(vSyncValue);
            frameRateSlider.gameObject.SetActive(!vSyncValue);

            AdjustNavigation();
        }

        public override void SetToDefaults()
        {
            // The default resolution is the last entry Unity reports.
            var newResolution = new Vector2Int(Screen.resolutions[Screen.resolutions.Length - 1].width, Screen.resolutions[Screen.resolutions.Length - 1].height);
            Save.SetResolution(newResolution);
            SettingsManager.I.ApplyResolution(newResolution);

            const int newQualitySetting = SettingDefaults.QualityTierIndex;
            Save.SetQualityTierIndex(newQualitySetting);
            SettingsManager.I.ApplyQualityTier(newQualitySetting);

            const int newFrameRate = SettingDefaults.Fps;
            Save.SetFrameRate(newFrameRate);
            SettingsManager.I.ApplyFrameRate(newFrameRate);

            const bool newWindowMode = SettingDefaults.WindowMode;
            Save.SetWindowMode(newWindowMode);
            SettingsManager.I.ApplyScreenMode(newWindowMode);

            const bool newSSAO = SettingDefaults.SSAO;
            Save.SetSSAO(newSSAO);
            SettingsManager.I.ApplySSAO(newSSAO);

            var vSyncValue = SettingDefaults.VSync;
            Save.SetVSync(vSyncValue);
            SettingsManager.I.ApplyVSync(vSyncValue);

            const bool newBloom = SettingDefaults.Bloom;
            Save.SetBloom(newBloom);
            SettingsManager.I.ApplyBloom(newBloom);

            const bool newChromaticAb= SettingDefaults.ChromaticAbberation;
            Save.SetChromaticAbberation(newChromaticAb);
            SettingsManager.I.ApplyChromaticAbberation(newChromaticAb);

            const bool newColorGrade = SettingDefaults.ColorGrade;
            Save.SetColorGrade(newColorGrade);
            SettingsManager.I.ApplyColorGrade(newColorGrade);

            const bool newVignette = SettingDefaults.Vignette;
            Save.SetVignette(newVignette);
            SettingsManager.I.ApplyVignette(newVignette);

            const bool newLensDistortion = SettingDefaults.LensDistortion;
            Save.SetLensDistortion(newLensDistortion);
            SettingsManager.I.ApplyLensDistortion(newLensDistortion);

            // Save already holds the defaults when SetSavedValues runs. The change events the
            // controls raise therefore find no difference from Save and do not apply again.
            SetSavedValues();
            frameRateSlider.gameObject.SetActive(!vSyncValue);
            AdjustNavigation();
        }

        private void AdjustNavigation()
        {
            // Navigation is a struct, so copies are edited and then assigned back to the controls.
            var toggleNavigation = vSyncToggle.navigation;
            var windowModeNavigation = windowModeToggle.navigation;
            
            // The branch reads Save.VSync, the applied state. With vSync on the slider is hidden,
            // so down from the vSync toggle and up from window mode link those two directly;
            // otherwise both go through the slider.
            if (Save.VSync)
            {
                toggleNavigation.selectOnDown = windowModeToggle;
                windowModeNavigation.selectOnUp = vSyncToggle;
            }
            else
            {
                toggleNavigation.selectOnDown = frameRateSlider;
                windowModeNavigation.selectOnUp = frameRateSlider;
            }

            vSyncToggle.navigation = toggleNavigation;
            windowModeToggle.navigation = windowModeNavigation;

            SettingsScreen.UpdateControlsOverlayText(false);
        }

        /// <summary>
        /// Compares the controls with the defaults, not with Save. Resolution, frame rate and
        /// preset are checked against default values, and the toggles against fixed states written
        /// here: window mode, bloom and vSync off, the others on.
        /// </summary>
        public override bool HasChanges()
        {
            // Compares the selected size against the last size Unity reports, which is the
            // default.
            var lastResolution = Screen.resolutions[Screen.resolutions.Length - 1];
            if (_resolutions[resolution.SelectedOptionIndex].Value != new Vector2Int(lastResolution.width, lastResolution.height))
            {
                return true;
            }

            if (GetFrameRate() != SettingDefaults.Fps)
            {
                return true;
            }

            if (windowModeToggle.isOn)
            {
                return true;
            }

            if (ssaoToggle.isOn == false)
            {
                return true;
            }

            if (bloomToggle.isOn)
            {
                return true;
            }

            if (chromaticAbberationToggle.isOn == false)
            {
                return true;
            }

            if (colorGradeToggle.isOn == false)
            {
                return true;
            }

            if (vignettaToggle.isOn == false)
            {
                return true;
            }

            if (lensDistortionToggle.isOn == false)
            {
                return true;
            }

            if (vSyncToggle.isOn)
            {
                return true;
            }

            return graphicsPreset.SelectedOptionIndex != SettingDefaults.QualityTierIndex;
        }

        public override void SetSavedValues()
        {
            // The resolution falls back to option 0 when the saved size is not in the list.
            resolution.SelectOption(GetResolutionIndex());
            graphicsPreset.SelectOption(Save.QualityTierIndex);

            windowModeToggle.isOn = Save.WindowMode;
            ssaoToggle.isOn = Save.SSAO;
            bloomToggle.isOn = Save.Bloom;
            chromaticAbberationToggle.isOn = Save.ChromaticAbberation;
            colorGradeToggle.isOn = Save.ColorGrade;
            vignettaToggle.isOn = Save.Vignette;
            lensDistortionToggle.isOn = Save.LensDistortion;
            vSyncToggle.isOn = Save.VSync;

            // Uses the toggle that was just loaded, which equals Save.VSync, so the slider's
            // visibility and AdjustNavigation agree.
            frameRateSlider.gameObject.SetActive(!vSyncToggle.isOn);

            AdjustNavigation();
            SetSavedFrameRate();
        }

        private void SetSavedFrameRate()
        {
            // Array.IndexOf gives -1 when the saved rate is not in frameRates, and the slider
            // clamps that to 0, the first rate. With the default array, a saved 60 gives index 1.
            frameRateSlider.value = Array.IndexOf(frameRates, Save.FrameRate);

            // A saved -1 shows the localized label instead of a number.
            if (Save.FrameRate == -1)
            {
                frameRateLocalizer.enabled = true;
            }
            else
            {
                frameRateLocalizer.enabled = false;
                frameRateText.text = $"{Save.FrameRate}";
            }
        }

        private string[] GetResolutionTexts()
        {
            // Only width and height are copied, so entries that differ in refresh rate become
            // equal. Distinct keeps one entry per size, in the order Unity lists them.
            var uniqueResolutions = Screen.resolutions.Select(res => new Resolution { width = res.width, height = res.height })
                .Distinct().ToArray();

            var texts = new string[uniqueResolutions.Length];
            // The list is cleared and refilled so it stays index-aligned with the texts returned.
            _resolutions.Clear();

            for (var i = 0; i < uniqueResolutions.Length; i++)
            {
                var res = uniqueResolutions[i];

                var text = $"{res.width} x {res.height}";
                texts[i] = text;
                var resPair = new KeyValuePair<string, Vector2Int>(text, new Vector2Int(res.width, res.height));
                
                _resolutions.Add(resPair);
            }

            return texts;
        }

        /// <summary>
        /// Linear search for the saved size; returns 0 when none matches.
        /// </summary>
        private int GetResolutionIndex()
        {
            for (var i = 0; i < _resolutions.Count; i++)
            {
                if (_resolutions[i].Value != Save.Resolution)
                {
                    continue;
                }

                return i;
            }

            return 0;
        }
        
        /// <summary>
        /// Removes the option and screen-opened listeners added in Initialize.
        /// </summary>
        private void OnDestroy()
        {
            resolution.RemoveOptionChangedListener(OnResolutionChanged);
            graphicsPreset.RemoveOptionChangedListener(OnGraphicPresetChanged);
            SettingsScreen.OnOpened.RemoveListener(OnSettingsScreenOpened);
        }

        /// <summary>
        /// Reports a change when the chosen index differs from the position of the saved resolution
        /// in the list.
        /// </summary>
        private void OnResolutionChanged(int resolutionIndex) => OnFieldChanged(GetResolutionIndex() != resolutionIndex);
        private void OnGraphicPresetChanged(int graphicPresetIndex) => OnFieldChanged(Save.QualityTierIndex != graphicPresetIndex);

        /// <summary>
        /// The slider argument is unused; the rate is read back through GetFrameRate. A rate of -1
        /// enables the localizer and has it relocalize at once, while any other rate disables the
        /// localizer and writes the number directly.
        /// </summary>
        private void OnFrameRateChanged(float sliderValue)
        {
            var newFrameRate = GetFrameRate();

            if (newFrameRate == -1)
            {
                frameRateLocalizer.enabled = true;
                frameRateLocalizer.OnLocalize(true);
            }
            else
            {
                frameRateLocalizer.enabled = false;
                frameRateText.text = $"{newFrameRate}";
            }
            
            OnFieldChanged(Save.FrameRate != newFrameRate);
        }

        private int GetFrameRate()
        {
            // Maps the slider's 0..1 position back to an index. With four rates and slider value
            // 2, normalizedValue is 2/3, Lerp gives 2 and the int cast yields index 2, which is 90
            // in the default array.
            var index = (int)Mathf.Lerp(0, frameRates.Length - 1, frameRateSlider.normalizedValue);
            return frameRates[index];
        }

        /// <summary>
        /// The resolution list is rebuilt after OnFieldChanged has applied the new window mode.
        /// </summary>
        private void OnWindowModeChange(bool value)
        {
            OnFieldChanged(value != Save.WindowMode);
            resolution.OverrideOptionTexts(GetResolutionTexts());
        }

        private void OnSSAOChange(bool value) => OnFieldChanged(value != Save.SSAO);
        private void OnBloomChange(bool value) => OnFieldChanged(value != Save.Bloom);
        private void OnChromaticAbberationChange(bool value) => OnFieldChanged(value != Save.ChromaticAbberation);
        private void OnColorGradeChange(bool value) => OnFieldChanged(value != Save.ColorGrade);
        private void OnVignetteChange(bool value) => OnFieldChanged(value != Save.Vignette);
        private void OnLensDistortionChange(bool value) => OnFieldChanged(value != Save.LensDistortion);
        private void OnVsyncChanged(bool value) => OnFieldChanged(value != Save.VSync);
        /// <summary>
        /// Rebuilds the list each time the settings screen opens, so it matches the resolutions
        /// Unity reports at that moment.
        /// </summary>
        private void OnSettingsScreenOpened() => resolution.OverrideOptionTexts(GetResolutionTexts());
    }
}
