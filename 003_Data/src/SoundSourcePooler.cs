/*
 * Keeps a serialized list of AudioSources and applies focus muting, pausing and resuming to all of
 * them together.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundSourcePooler : AudioComponent
{
    [SerializeField] private List<AudioSource> sourcePool;
    [SerializeField] private UnityEngine.Audio.AudioMixerGroup defaultOutput;
    
    public List<AudioSource> SourcePool => sourcePool;
    
    /// <summary>
    /// Muting on focus loss lets playback positions keep advancing, whereas PauseAll and ResumeAll
    /// hold them in place.
    /// </summary>
    public override void OnFocusChanged(bool focus)
    {
        foreach (var source in sourcePool)
        {
            source.mute = !focus;
        }
    }

    public void PauseAll()
    {
        foreach (var source in sourcePool)
        {
            source.Pause();
        }
    }

    public void ResumeAll()
    {
        foreach (var source in sourcePool)
        {
            source.UnPause();
        }
    }
}
