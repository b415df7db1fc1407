/*
 * Owns the master AudioMixer and the audio listener and writes volume settings into exposed mixer
 * parameters. Awake sets a 512-sample DSP buffer, reapplies the audio configuration, subscribes to
 * configuration changes and pushes Sound.PORTAL_MIX down. The Adjust methods map a slider value
 * through volumeCurve before writing it, while the Toggle methods write 0 or Sound.FADER_DOWN
 * directly, so whichever call runs last decides the value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioConfiguration : AudioComponent {
   
    private UnityEngine.AudioConfiguration hardware;

    [SerializeField]
    private AudioListener listener;

    [SerializeField]
    private AudioMixer masterMix;

    [Space]
    [SerializeField]
    private AnimationCurve volumeCurve;

    public List<MusicSequencer> musicSequencers;

    
    public override void OnDestroy()
    {
        // Unsubscribes from the static event so the destroyed component is not called back.
        AudioSettings.OnAudioConfigurationChanged -= AudioSettings_OnAudioConfigurationChanged;
        base.OnDestroy();
    }

    /// <summary>
    /// Initial Configuration
    /// </summary>
    public override void Awake()
    {
        hardware           = AudioSettings.GetConfiguration();
        hardware.dspBufferSize = 512;
        // AudioSettings.Reset reinitializes audio output with the modified configuration, which
        // stops any sound already playing.
        AudioSettings.Reset(hardware);

        AudioSettings.OnAudioConfigurationChanged += AudioSettings_OnAudioConfigurationChanged;

        base.Awake();
        SetParameter(Sound.PORTAL_MIX, Sound.FADER_DOWN);
    }

    private void AudioSettings_OnAudioConfigurationChanged(bool deviceWasChanged)
    {
        OnAudioConfigChange();
    }

    /// <summary>
    /// Enable On Player Start
    /// </summary>
    /// <param name="value"></param>
    public void Listener(bool value)
    {
        listener.enabled = value;
    }



    /// <summary>
    /// Delegated per Game Input
    /// </summary>
    public void OnAudioConfigChange()
    {
       
    }

    /// <summary>
    /// Delegate Mixer Adjustment From Outside
    /// </summary>
    public void AdjustMaster(float volume)
    {
        SetParameter(Sound.MASTER, volumeCurve.Evaluate(volume));
    }



    /// <summary>
    /// Parameter Adjustment
    /// </summary>
    /// <param name="volume"></param>
    public void AdjustEnvironment(float volume)
    {
        SetParameter(Sound.AMBIENCE, volumeCurve.Evaluate(volume));
    }

    /// <summary>
    /// Parameter Adjustment
    /// </summary>
    /// <param name="volume"></param>
    public void AdjustMusicVolume(float volume)
    {
        SetParameter(Sound.MUSIC, volumeCurve.Evaluate(volume));
    }
    public void ToggleMusicVolume(bool enable)
    {
        SetParameter(Sound.MUSIC, enable ? 0 : Sound.FADER_DOWN);
    }

    /// <summary>
    /// Parameter Adjustment
    /// </summary>
    /// <param name="volume"></param>
    public void AdjustSoundVolume(float volume)
    {
        SetParameter(Sound.SOUNDS, volumeCurve.Evaluate(volume));
        // One slider value drives both the sounds and the UI parameters.
        SetParameter(Sound.UI,     volumeCurve.Evaluate(volume));
    }
    public void ToggleSoundVolume(bool enable)
    {
        SetParameter(Sound.SOUNDS, enable ? 0 : Sound.FADER_DOWN);
        SetParameter(Sound.UI,     enable ? 0 : Sound.FADER_DOWN);
    }


    /// <summary>
    /// Master Makeup
    /// </summary>
    public void SetParameter(string paramName, float value)
    {
        masterMix.SetFloat(paramName, value);
    }

    public float GetParameter(string paramName)
    {
        // GetFloat's success flag is discarded; the method returns whatever GetFloat wrote to
        // result.
        masterMix.GetFloat(paramName, out float result);
        return result; 
    }

    public void SetParameterOverTime(string paramName, float value, float time)
    {
        // Moves the parameter a fraction of the remaining gap per call: current -80, target 0 and
        // time 0.25 give -60. Mathf.Lerp clamps time, so 1 or more sets the target exactly.
        float lerpValue = Mathf.Lerp(GetParameter(paramName), value, time);
        masterMix.SetFloat(paramName, lerpValue);
    }
}
