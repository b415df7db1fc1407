/*
 * Plays a three-part layered track from a SequnecerPlaylist on the first three AudioSources in
 * outputs. StartPlayback crossfades the normal music out through MusicSystem's boss crossfade,
 * assigns the clips and plays every source that has one. StopPlayback reverses this. Load and
 * unload calls move the clips' audio data in and out of memory, and focus changes mute the
 * outputs.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Audio;

public class MusicSequencer : MonoBehaviour
{
    [Space, Header("Sequencer Playlist")]
    [SerializeField] private SequnecerPlaylist playlist;
    [SerializeField] private List<AudioSource> outputs;
    
    private bool _sequencerPlaying;

    #region Unity Event Functions

    /// <summary>
    /// Muting rather than pausing keeps each source's playback position moving while the
    /// application is unfocused.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        foreach (AudioSource output in outputs)
        {
            output.mute = !focus;
        }
    }

    private void Start()
    {
        // The clips' audio data is unloaded at start, and LoadSequencerMusic is what brings it
        // back into memory.
        UnLoadSequencerMusic();
    }

    #endregion
    
    private void SetOutputValues()
    {
        // Needs at least three outputs: index 0 takes Main, and indexes 1 and 2 take the two
        // layers.
        outputs[0].clip = playlist.Main.Clip;
        outputs[1].clip = playlist.Layer1.Clip;
        outputs[2].clip = playlist.Layer2.Clip;
    }
    
    public void StartPlayback()
    {
        // The flag turns repeated calls into no-ops, so the crossfade coroutine is not restarted
        // while the sequencer is already playing.
        if (_sequencerPlaying) return;
       
        SoundManager.I.Music.ExecuteBossCrossfade(true);
        SetOutputValues();
        
        _sequencerPlaying = true;
        
        foreach (var output in outputs)
        {
            // Sources without a clip are skipped, so a playlist with an empty layer still plays
            // its other parts.
            if (output.clip != null) output.Play();
        }
    }

    public void StopPlayback()
    {
        if (!_sequencerPlaying) return;
        SoundManager.I.Music.ExecuteBossCrossfade(false);
        
        foreach (var output in outputs)
        {
            if (output.clip != null)
            {
                output.Stop();
                // Clearing the clip means the next StartPlayback reassigns all clips from the
                // playlist.
                output.clip = null;
            }
                
            _sequencerPlaying = false;
        }
    }

    public void LoadSequencerMusic()
    {
        playlist.Main.Clip.LoadAudioData();
        playlist.Layer1.Clip.LoadAudioData();
        playlist.Layer2.Clip.LoadAudioData();
    }
    
    public void UnLoadSequencerMusic()
    {
        playlist.Main.Clip.UnloadAudioData();
        playlist.Layer1.Clip.UnloadAudioData();
        playlist.Layer2.Clip.UnloadAudioData();
    }

    public enum ModifierType { Movement, Combat, Health }
}
