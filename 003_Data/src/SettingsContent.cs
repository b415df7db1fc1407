/*
 * Drives the settings screen: music and sound volume with mute toggles, rumble, a wrapping
 * graphics quality selector, and language cycling. OnEnable loads every control from the saved
 * settings. Each handler writes the settings, applies them to the sound or input systems, and
 * redraws its own widgets. Quality tiers are looked up in a dictionary that Awake builds from the
 * inspector list, keyed by the tier enum.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using InputManagement;

public class SettingsContent : MonoBehaviour
{
    #region Fields
    [Header("Settings")]
    [SerializeField] private Slider musicSlider;
    [SerializeField] private Image musicDisabledIcon;
    [SerializeField] private Image musicEnabledIcon;

    [Space]
    [SerializeField] private Slider soundSlider;
    [SerializeField] private Image soundDisabledIcon;
    [SerializeField] private Image soundEnabledIcon;

    [Space]
    [SerializeField] private GameObject rumbleButton;
    [SerializeField] private Image rumbleDisabledIcon;
    [SerializeField] private Image rumbleEnabledIcon;

    [Header("Graphics Slider")]
    [Space]
    [SerializeField] private Slider graphicsSlider;
    [SerializeField] private Image sliderImage;
    [SerializeField] private float sliderAnimationDuration = 0.5f;
    [SerializeField] private TMP_Text qualityType;
    [SerializeField] private QualityTierInfo[] qualityTierInfos;

    
    /// <summary>
    /// Filled in Awake; Add throws on a duplicate tier, and the lookups below throw if a tier has
    /// no entry.
    /// </summary>
    private Dictionary<QualityTierType, QualityTierInfo> qualityTierInfoHash = new Dictionary<QualityTierType, QualityTierInfo>();
    private Coroutine sliderAnimation;

    [Header("Language")]
    [SerializeField] private Image languageFlag;
    [SerializeField] private TMP_Text languageType;
    [SerializeField] private Material chineseMaterial;
    [SerializeField] private Material baseMaterial;
    [SerializeField] private GameObject languageSaveButton;
    [SerializeField] private GameObject reloadInfo;
    /// <summary>
    /// Starts at -1, so the first NextLanguage selects 0 and the first PreviousLanguage selects the
    /// last entry.
    /// </summary>
    private int languageIndex = -1;

    [SerializeField] private Animator languageSaveButtonAnimator;
    #endregion

    #region Initialization
    private void Awake()
    {
        foreach (QualityTierInfo qualityTierInfo in qualityTierInfos)
        {
            qualityTierInfoHash.Add(qualityTierInfo.QualityTierType, qualityTierInfo);
        }
    }

    private void OnEnable()
    {
        rumbleButton.SetActive(false);

        // Set instantly so that opening the screen doesn't animate the slider from a stale value.
        SetQualityVisuals(SaveManager.I.Settings.QualityTierIndex, true);

        RefreshMusic();
        RefreshSound();
        SetLanguageVisuals();

        rumbleDisabledIcon.enabled = !SaveManager.I.Settings.RumbleEnabled;
        rumbleEnabledIcon.enabled = SaveManager.I.Settings.RumbleEnabled;
    }
    #endregion

    #region Management
    public void ToggleMusic()
    {
        // Unmuting restores the saved volume; if that is 0 or less, it uses 0.2 and saves it.
        // Muting passes 0 without saving, so the stored volume survives: with 0.7 saved, muting
        // sets 0 and the muted flag, and unmuting applies 0.7 again.
        if(SaveManager.I.Settings.MusicMuted)
        {
            float v = SaveManager.I.Settings.MusicVolume;
            var noSavedVolume = v <= 0;
            AdjustMusic(noSavedVolume ? 0.2f : v, noSavedVolume);
        } else
        {
            AdjustMusic(0, false);
        }
        GameUI.I.ClickFeedback();
    }

    public void ToggleSound()
    {
        if (SaveManager.I.Settings.SoundMuted)
        {
            float v = SaveManager.I.Settings.SoundVolume;
            var noSavedVolume = v <= 0;
            AdjustSound(noSavedVolume ? 0.2f : v, noSavedVolume);
        }
        else
        {
            AdjustSound(0, false);
        }
        GameUI.I.ClickFeedback();
    }

    /// <summary>
    /// One-parameter overload that a slider's value-changed event can bind to; it always saves the
    /// volume.
    /// </summary>
    public void AdjustMusic(float volume)
    {
        AdjustMusic(volume, true);
    }

    public void AdjustMusic(float volume, bool saveVolume = true)
    {
        if(saveVolume)
        {
            SaveManager.I.Settings.SetMusicVolume(volume);
        }

        // The muted flag is derived from the volume on every call, so dragging the slider to 0
        // also mutes.
        SaveManager.I.Settings.MusicMuted = volume <= 0;
        SaveManager.I.Settings.Save();
        SoundManager.I.Settings.AdjustMusicVolume(volume);
        RefreshMusic();
    }

    float lastSoundAdjustmentTime;

    public void AdjustSound(float volume)
    {
        AdjustSound(volume, true);
    }

    public void AdjustSound(float volume, bool saveVolume = true)
    {
        // Plays a click at most once per 0.166 s of unscaled time while the slider moves: calls at
        // 1.00, 1.10 and 1.20 play at 1.00 and 1.20.
        if (lastSoundAdjustmentTime < Time.unscaledTime - 0.166f)
        {
            lastSoundAdjustmentTime = Time.unscaledTime;
            SoundManager.I.ButtonClick(SoundManager.ButtonType.Select);
        }

        if (saveVolume)
        {
            SaveManager.I.Settings.SetSoundVolume(volume);
        }

        SaveManager.I.Settings.SoundMuted = volume <= 0;
        SaveManager.I.Settings.Save();
        SoundManager.I.Settings.AdjustSoundVolume(volume);
        RefreshSound();
    }

    public void IncreaseGraphics()
    {
        GameUI.I.ClickFeedback();

        int value = SaveManager.I.Settings.QualityTierIndex;
        // Wraps past the last tier to 0; with 3 tiers, index 2 becomes 0. Indices are cast to
        // QualityTierType, so the code relies on tier values running 0..count-1.
        if(++value >= System.Enum.GetValues(typeof(QualityTierType)).Length)
        {
            value = 0;
        }

        SetGraphics(value);
        SaveManager.I.Settings.SetQualityTierIndex(value);
    }

    public void DecreaseGraphics()
    {
        GameUI.I.ClickFeedback();

        int value = SaveManager.I.Settings.QualityTierIndex;
        // Going below 0 wraps to the last tier.
        if (--value < 0)
        {
            value = System.Enum.GetValues(typeof(QualityTierType)).Length - 1;
        }

        SetGraphics(value);
        SaveManager.I.Settings.SetQualityTierIndex(value);
    }

    private void SetGraphics(int qualityTierIndex)
    {
        SetQualityVisuals(qualityTierIndex);
    }

    /// <summary>
    /// The slider is 1-based: tier index 0 shows as slider value 1. With instantSet, the slider and
    /// color are set first, so the animation started below runs from the target to itself.
    /// Otherwise a running animation is stopped and a new one starts from the current slider value.
    /// </summary>
    private void SetQualityVisuals(int qualityTierIndex, bool instantSet = false)
    {
        QualityTierType qualityTierType = (QualityTierType)qualityTierIndex;
        if(instantSet)
        {
            graphicsSlider.value = qualityTierIndex + 1;
            sliderImage.color = qualityTierInfoHash[qualityTierType].Color;
        }
        else if(sliderAnimation != null)
        {
            StopCoroutine(sliderAnimation);
            sliderAnimation = null;
        }

        sliderAnimation = StartCoroutine(SliderAnimation(qualityTierIndex + 1, qualityTierInfoHash[qualityTierType].Color));

        qualityType.color = qualityTierInfoHash[qualityTierType].Color;
        qualityType.fontSharedMaterial = baseMaterial;
        qualityType.text = qualityTierInfoHash[qualityTierType].Title;
    }

    /// <summary>
    /// Advances t by unscaled time, so it runs while the game is paused and finishes after roughly
    /// sliderAnimationDuration seconds. Value and color follow separate curves.
    /// </summary>
    private IEnumerator SliderAnimation(float endValue, Color endColor)
    {
        float startValue = graphicsSlider.value;
        Color startColor = sliderImage.color;
        float t = 0;

        while (t < 1)
        {
            t += Time.unscaledDeltaTime / sliderAnimationDuration;
            graphicsSlider.value = Mathf.Lerp(startValue, endValue, AssetManager.I.Curves.SliderValue.Evaluate(t));
            sliderImage.color = Color.Lerp(startColor, endColor, AssetManager.I.Curves.SliderColor.Evaluate(t));
            yield return null;
        }
    }

    public void ToggleRumble()
    {
        // Writes the new state to the settings before updating the icons and the input system.
        var enabledRumble = !SaveManager.I.Settings.RumbleEnabled;
        SaveManager.I.Settings.SetRumbleEnabled(enabledRumble);
        rumbleDisabledIcon.enabled = !enabledRumble;
        rumbleEnabledIcon.enabled = enabledRumble;
        GameUI.I.ClickFeedback();

        if(enabledRumble)
            InputManager.EnableRumble();
        else
            InputManager.DisableRumble();
    }

    private void RefreshMusic()
    {
        // A muted channel shows 0 whatever volume is stored. SetValueWithoutNotify updates the
        // slider without firing its value-changed event, so refreshing doesn't call AdjustMusic
        // again.
        float volume = SaveManager.I.Settings.MusicMuted ? 0 : SaveManager.I.Settings.MusicVolume;

        musicSlider.SetValueWithoutNotify(volume);

        if (volume > 0)
        {
            musicDisabledIcon.enabled = false;
            musicEnabledIcon.enabled = true;
        }
        else
        {
            musicDisabledIcon.enabled = true;
            musicEnabledIcon.enabled = false;
        }
    }

    private void RefreshSound()
    {
        // Same as RefreshMusic, for the sound channel.
        float volume = SaveManager.I.Settings.SoundMuted ? 0 : SaveManager.I.Settings.SoundVolume;

        soundSlider.SetValueWithoutNotify(volume);

        if (volume > 0)
        {
            soundDisabledIcon.enabled = false;
            soundEnabledIcon.enabled = true;
        }
        else
        {
            soundDisabledIcon.enabled = true;
            soundEnabledIcon.enabled = false;
        }
    }

    public void NextLanguage()
    {
        // Cycles through LanguageInfoData, wrapping at both ends.
        if (++languageIndex >= AssetManager.I.Assets.LanguageInfoData.Length)
            languageIndex = 0;

        SetLanguageVisuals();
    }

    public void PreviousLanguage()
    {
        if (--languageIndex < 0)
            languageIndex = AssetManager.I.Assets.LanguageInfoData.Length -1;

        SetLanguageVisuals();
    }

    /// <summary>
    /// Resets the save button, the reload hint and the label material; languageIndex isn't read
    /// here.
    /// </summary>
    private void SetLanguageVisuals()
    {
        languageSaveButton.SetActive(false);
        reloadInfo.SetActive(false);
        languageType.fontSharedMaterial = baseMaterial;
    }

    public void SetLanguage()
    {
        // Plays the button's pressed animation before the settings are written.
        languageSaveButtonAnimator.SetTrigger(AnimHash.Pressed);
        // Saves the chosen language, then restarts into the main menu so every text is loaded again.
        SaveManager.I.Settings.Language = languageIndex;
        SaveManager.I.Settings.Save();
        GameManager.I.RestartScene(StartGameStateType.MainMenu);
    }
    #endregion
}

/// <summary>
/// Inspector entry pairing a quality tier with the color and title shown for it.
/// </summary>
[System.Serializable]
public class QualityTierInfo
{
    #region Variables
    [SerializeField] private QualityTierType qualityLevel;
    public QualityTierType QualityTierType => qualityLevel;

    [SerializeField] private Color color;
    public Color Color => color;

    [SerializeField] private string title;
    public string Title => title;
    #endregion
}
