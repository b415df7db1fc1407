/*
 * Plays a pawn's sounds by index from a list of SoundEvents. Playback requires the Gameplay state,
 * an active object and an enabled entry. It then goes either to a dedicated AudioSource on the
 * pawn or to Sound.PlayClip at the pawn's position. Editor helpers build the list from the handle
 * field.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

public class PawnAudio : MonoBehaviour
{
    public List<SoundEvent> sounds = new();
    public int selecter {get;set;}
    public SoundEvent handle;
    public AudioSource dedicatedOutput;
    public bool bypassEvents;
    public bool useDedicated;
    
    #region Editor
    public void AddSound() 
    {
        // Appends the current handle and then clears it, so each addition needs a new handle.
        sounds.Add(GetNew());
        handle = null;
    }
    
    public void RemoveSoundFromList() => sounds.RemoveLast();

    private SoundEvent GetNew() => handle;
    #endregion
    
    public void PlayPawnSound(int soundId)
    {
        // soundId must be a valid index into sounds, and nothing plays outside the Gameplay state
        // or while the object is inactive in the hierarchy.
        if (!PlaybackEnabled()) return;
        if (!sounds[soundId].soundEnabled) return;

        if (useDedicated)
        {
            PlayClipDedicated(soundId);
            return;
        }
        DefaultPlay(soundId);
    }

    public void DefaultPlay(int soundId)
    {
        if (bypassEvents) return;
        // Entries with no sound data are skipped.
        if (!sounds[soundId].sound) return;
        
        Sound.PlayClip(sounds[soundId].sound, transform.position);
    }
    
    private bool PlaybackEnabled() => GameManager.I.currentGameState == GameState.Gameplay 
        && gameObject.activeInHierarchy;
    
    #region Dedicated Audio Source
    private void PlayClipDedicated(int index)
    {
        if (bypassEvents) return;
        
        // Each play replaces the clip, so a new sound cuts off the previous one on this source;
        // RandomClip avoids repeating the last clip when more than one exists.
        dedicatedOutput.clip = sounds[index].sound.RandomClip();
        dedicatedOutput.Play();
    }
    
    public void SetupDedicatedAudio()
    {
        // Reuses an AudioSource already on the object and adds one only if none exists;
        // playOnAwake is off so the added source stays silent until it is played.
        if (TryGetComponent(out dedicatedOutput)) return;
        
        dedicatedOutput = gameObject.AddComponent<AudioSource>();
        dedicatedOutput.playOnAwake = false;
    }
    
    public void ClearDedicatedAudio()
    {
        dedicatedOutput = null;
    }

    private void OnDisable()
    {
        if (dedicatedOutput) dedicatedOutput.Stop();
    }
    #endregion
}
