/*
 * Holds the game's serialized AudioSources for sound effects, music, cutscenes and two ambient
 * lists, exposing each through a read-only property. The list properties hand out the serialized
 * lists themselves, so callers change clips and volumes on these same sources. A focus change
 * mutes every source except the cutscene output when focus is lost and unmutes them when it
 * returns. The ambient methods start, resume, stop or empty both lists, skipping sources without a
 * clip whenever playback is started.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioOutputs : AudioComponent {

    [Header("Game Sound Outputs")]
    [SerializeField]
    private AudioSource buttonsOut;

    [SerializeField]
    private AudioSource uiEventsOut;

    [SerializeField]
    private AudioSource gibsOut;

    [SerializeField]
    private AudioSource puzzleOut;

    [SerializeField]
    private AudioSource itemsOut;

    [SerializeField]
    private AudioSource pawnOut;


    [Header("Music & Cutscene")]
    [SerializeField]
    private AudioSource gameplay;

    [SerializeField]
    private AudioSource main;
    
    [SerializeField]
    private AudioSource cutsceneOut;


    [Header("Ambience")]
    [SerializeField]
    private List<AudioSource> ambientMain;

    [SerializeField]
    private List<AudioSource> ambientLayer;

    public AudioSource Buttons     => buttonsOut  ;
    public AudioSource UiEvents    => uiEventsOut ;
    public AudioSource Gibs        => gibsOut     ;
    public AudioSource PuzzleTech  => puzzleOut   ;
    public AudioSource ItemStream  => itemsOut    ;
    public AudioSource ClientSide  => pawnOut     ;

    public AudioSource GameMusic   => gameplay    ;
    public AudioSource MenuMusic   => main        ;
    public AudioSource Cutscene    => cutsceneOut ;

    public List<AudioSource> AmbientMain  => ambientMain  ; 
    public List<AudioSource> AmbientLayer => ambientLayer ;



    /// <summary>
    /// Reduce Sound Burden When Exiting Game
    /// </summary>
    /// <param name="focus"></param>
    public override void OnFocusChanged(bool focus){
        FocusMute(focus);
        FocusMuteMusic(focus);
    }
    private void FocusMuteMusic(bool focus){
        gameplay.mute = !focus;
        main.mute     = !focus;
    }
    private void FocusMute(bool focus){
        buttonsOut.mute  = !focus;
		uiEventsOut.mute = !focus;
		gibsOut.mute     = !focus;
		puzzleOut.mute   = !focus;
		itemsOut.mute    = !focus;
		pawnOut.mute     = !focus;

        // Ambient lists are muted per source, covering however many sources are serialized.
        foreach(AudioSource source in ambientMain) {
            source.mute = !focus;
        }
        foreach(AudioSource source in ambientLayer) {
            source.mute = !focus;
        }
    }



    /// <summary>
    /// First LAunch of Variations - Enter Dungeon Event
    /// </summary>
    public void LaunchAmbientLayers()
    {
        // Launch Layers
        foreach(AudioSource source in ambientLayer) {
            // Layers without a clip are skipped, so only the layers given clips start.
            if(!source.clip){ continue; }

            // Each layer is rewound to the first sample before playing; AmbienceResumePlay calls
            // Play without touching the position.
            source.timeSamples = 0;
            source.Play();
        }
    }

    /// <summary>
    /// Resume Stopped Playback
    /// </summary>
    public void AmbienceResumePlay()
    {
        foreach(AudioSource source in ambientLayer) {
            if(!source.clip){ continue; }
            source.Play();
        }
        foreach(AudioSource source in ambientMain) {
            if(!source.clip){ continue; }
            source.Play();
        }
    }

    /// <summary>
    /// Multiplayer Handling
    /// </summary>
    public void AmbienceStop()
    {        
        // Clips stay assigned after stopping, so AmbienceResumePlay can start the same sources
        // again.
        foreach(AudioSource source in ambientLayer) {
            source.Stop();
        }
        foreach(AudioSource source in ambientMain) {
            source.Stop();
        }
    }

    /// <summary>
    /// Empty Layer Clips
    /// </summary>
    public void Clear()
    {
        // Both the layer and the main lists lose their clips and are rewound, leaving every
        // ambient source empty until clips are assigned again.
        foreach(AudioSource source in ambientLayer) {
            source.clip = null;
            source.timeSamples = 0;
        }
        foreach(AudioSource source in ambientMain) {
            source.clip = null;
            source.timeSamples = 0;
        }
    }
}
