using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Crossfades ambience volumes along the profile curves by depth state, swaps mainland tracks per
/// tracker, and filters by camera distance.
/// </summary>
public class AmbienceControl : AudioComponent {
    
    [SerializeField]
    private float _filterCut = 0.5f;

    [SerializeField]
    private Vector2 _filter = new Vector2(40, 50);

    [Space]
    [SerializeField]
    private List<AudioClip> _mainlandClips;

    [SerializeField]
    private float _trasitionSpeed = 0.5f;

    private AudioSource _last, _next;
    private LevelAmbienceProfile _profile;
    private AmbienceState _state;
    private int _activeLayers, _currentMainIndex, _trackerId;

    private bool _soloMode, _canTrigger, _runTransition, _runMainSwap, _runCooldown, _cameraUpdate, _running;

    private float _currentLastVolume, _currentNextVolume;
    private float _cameraDistance;
    private float _transitionTime  = 1, _transitionTimeMain = 1;
    private float _curvePosition, _lastPosition, _retriggerTime;    



    /// <summary>
    /// Delegated Update
    /// </summary>
    public void OnUpdate()
    {
        // Editing and the coop screen skip all work, including camera filtering; multiplayer still
        // gets camera filtering but no transitions.
        if(GameManager.I.currentGameState == GameState.Editing) { return;}

        // Stop process on UI screens
        if(_manager.State.Last == AudioStateControl.AudioStates.CoopScreen) { return; }
        CameraInflunceUpdate();

        // Stop process on Multiplayer
        if(_disabled) { return;}

        CooldownUpdate();
        MainTransition();
        
        if(!_runTransition) { return;}

        CurvePositionUpdate();
        LayersValueUpdate();
    }

    /// <summary>
    /// Set External Values set and not Local config work
    /// </summary>
    public void OnLevelInitialize(LevelAmbienceSet set)
    {
        _manager.AmbienceSetValues(set);

        // A missing set pulls the ambient send down and blocks triggers, leaving _profile as it
        // was.
        if(!set) {
            _manager.Settings.SetParameter(Sound.AMBIENT_SEND, Sound.FADER_DOWN);
            _canTrigger = false;
            return;
        }

        Setup(set);
    }



    /// <summary>
    /// Basic Initial Setup
    /// If Ambience Set Received
    /// </summary>
    private void Setup(LevelAmbienceSet ambienceSet)
    {
        // Disable if audio isn't working
        if(ambienceSet.MainlandClips.IsNullOrEmpty()) {
            return;
        }       

        // Only Update Profile if Valid!
        _profile = ambienceSet.Profile;
        // Non-dungeon profiles keep the send down; dungeon profiles have it driven from camera
        // distance instead.
        if(!_profile.IsDungeon) {
            _manager.Settings.SetParameter(Sound.AMBIENT_SEND, Sound.FADER_DOWN);
        }

        AudioSetup(ambienceSet);
    }

    /// <summary>
    /// Audio Level Texture Setup
    /// </summary>
    private void AudioSetup(LevelAmbienceSet ambienceSet)
    {
        // Clearing every source first drops clips from a previous level, since layers past the new
        // set's count would otherwise keep old clips.
        _manager.Outputs.Clear();
        
        // Copied so later swaps index this level's clips; index 0 is the starting track.
        _mainlandClips = new List<AudioClip>(ambienceSet.MainlandClips);

        // Start Track For Every Scene - Attach Scene Specific Music
        _manager.Outputs.AmbientMain[_currentMainIndex].clip = _mainlandClips[0];

        // Security Check
        if(ambienceSet.LayersClips.IsNullOrEmpty()) { return; }

        // Split Layer Tracks For Every Scene
        _activeLayers = 0;
        // Assumes AmbientLayer has at least as many sources as the set has layer clips; more clips
        // throws.
        for(int i = 0; i < ambienceSet.LayersClips.Count; i++) {
            _manager.Outputs.AmbientLayer[i].clip = ambienceSet.LayersClips[i];
            _activeLayers++;
        }

    }

    /// <summary>
    /// Single or Multi Playback Mode
    /// </summary>
    private void ModeSetup()
    {
        // Inverted Check
        _soloMode = _manager.State.SinglePlayerMode;
        // Ambience transitions only run in single player; multiplayer is left with a fixed main
        // volume.
        _disabled = !_soloMode;

        _cameraUpdate     = _soloMode;
        
        _canTrigger       = _soloMode;
    }



    /// <summary>
    /// Configuration after all required components are set up
    /// Enables Player Trigger Calls
    /// </summary>
    private void PlaybackSetup()
    {
        // Launch Layers
        if(_soloMode) {
            _manager.Outputs.LaunchAmbientLayers();
        }else{
            // Multiplayer has no depth transitions, so the main track sits at a fixed half volume
            // and layers are not started.
            _manager.Outputs.AmbientMain[_currentMainIndex].volume = 0.5f;
        }

        // Launch Main
        _manager.Outputs.AmbientMain[_currentMainIndex].Play();


        // Make sure this will play properly
        if(_profile.IsStatic) {
            // Static profiles never run layer transitions, so the main volume is set to the
            // Mainland point of curve 0 up front.
            _manager.Outputs.AmbientMain[_currentMainIndex].volume = _profile.Curves[0].Evaluate(0.25f);
        }
    }

    /// <summary>
    /// Start Playback Sequence
    /// </summary>
    public void StartPlayback()
    {
        // Requires a profile from Setup; the _running guard makes repeat calls no-ops until
        // StopAll.
        if(!_profile) { return; }
        if(_running) { return; }

        _running = true;

        SplitProfileOnStart();

        ModeSetup();
        PlaybackSetup();
    }

    /// <summary>
    /// Stop and Reset in one
    /// </summary>
    public void StopAll()
    {
        if(!_running) { return; }
        _running = false;

        // Returning the state to Off keeps the next trigger from matching a stale state and
        // skipping its transition.
        SetState((int)AmbienceState.Off);

        // Stop all
        _manager.Outputs.AmbienceStop();
    }



    /// <summary>
    /// Update Sounds on Player Trigger
    /// </summary>
    public void RetriggerCheck(GroundTile tile)
    {
        if(!_profile || !_canTrigger) { return; }

        // Static profiles always target Mainland; otherwise the tile's DepthIndex is cast straight
        // to AmbienceState, so it must be within the enum range.
        SetState(_profile.IsStatic ? (int)AmbienceState.Mainland : tile.DepthIndex);
        MainlandSwitch(tile);
    }



    /// <summary>
    /// Hard Split On Multiplayer
    /// </summary>
    private void SplitProfileOnStart()
    {
        if(!_profile.UnderWaterLayer) { return; }

        // Tracker 0 gets the underwater filter on; any other tracker gets it off.
        float value = _trackerId == 0 ? Sound.UNDERWATER_ON : Sound.UNDERWATER_OFF;
        _manager.Settings.SetParameter(Sound.UNDERWATER_FILTER, value);
    }

    /// <summary>
    /// Field Trigger Changed Effect
    /// </summary>
    /// <param name="time"></param>
    private void SplitProfileUpdate(float time)
    {
        if(!_profile.UnderWaterLayer) { return;}

        // Transition LogLowPass Value 
        float value = _trackerId == 0 ? Sound.UNDERWATER_ON : Sound.UNDERWATER_OFF;
        // Called each frame with a rising time, so each step lerps from the mixer's current value,
        // easing in faster than a linear fade.
        _manager.Settings.SetParameterOverTime(Sound.UNDERWATER_FILTER, value, time);
    }
    


    /// <summary>
    /// Curve Position Trasitioning Over Time on Field Trigger Call
    /// </summary>
    private void CurvePositionUpdate()
    {
        if(_transitionTime < 1) {
            // Unscaled time keeps ambience moving while the game is paused; at speed 0.5 a
            // transition takes 2 s.
            _transitionTime += Time.unscaledDeltaTime * _trasitionSpeed;
            // NextPoint is reread every frame, so a state change mid-transition retargets smoothly
            // from the saved start position.
            _curvePosition = Mathf.Lerp(_lastPosition, NextPoint(), _transitionTime);
            
            return;
        }
        
        _runTransition = false;
    }

    /// <summary>
    /// Mixer Lerp To CurvePosition Input
    /// Over MixerProfile Curve
    /// </summary>
    private void LayersValueUpdate()
    {
        if(!_profile) { return;}
       
        // If Transition is Happening Ignore or Last Position is preserved
        if(!_runMainSwap) {
            // During a main-track crossfade MainTransition owns the main volume, so it is not
            // overwritten here.
            _manager.Outputs.AmbientMain[_currentMainIndex].volume = _profile.Curves[0].Evaluate(_curvePosition);
        }

        // Return To Slow Animation When Not Animate
        if(_profile.IsStatic) { return; }
        
        for(int i = 0; i < _activeLayers; i++) {
            // Curve 0 drives the main track, so layer i uses curve i + 1; the profile needs at
            // least _activeLayers + 1 curves.
            _manager.Outputs.AmbientLayer[i].volume = _profile.Curves[(i + 1)].Evaluate(_curvePosition);           
        }
    }

    /// <summary>
    /// Distance Driven Graphical Volume Control
    /// </summary>
    private void CameraInflunceUpdate()
    {
        // Camera Influence
        if(!_cameraUpdate || !_player) { return; }

        // Velocity Filtering Over Distance
        _cameraDistance = _player.CameraController.FreeLookValueY;
        // FreeLookValueY is used as a 0..1 blend: 0 leaves the filter at 1, 1 takes it to
        // _filterCut (0.5 by default).
        float filterValue = Mathf.Lerp(1, _filterCut, _cameraDistance);

        _manager.Settings.SetParameter(Sound.AMBIENT_FILTER_A, filterValue);
        _manager.Settings.SetParameter(Sound.AMBIENT_FILTER_B, filterValue);
        
        // Security
        if(!_profile || !_profile.IsDungeon) { return; }

        // Dungeon send rises from -14 at distance 0 to 0 at distance 1; 0.5 gives -7.
        _manager.Settings.SetParameter(Sound.AMBIENT_SEND, Mathf.Lerp(-14, 0, _cameraDistance));
    }



    public enum AmbienceState
    {
        Off,
        Mainland,
        NearEdge,
        Edge,
        OceanVoid
    }

    private void SetState(int nextIndex)
    {
        // Repeating the current state does not restart the transition or the cooldown.
        if((int)_state == nextIndex) { return; }

        _state = (AmbienceState)nextIndex;        

        // Starting from the current curve position instead of the old target avoids a jump when a
        // transition is interrupted.
        _lastPosition   = _curvePosition;
        _transitionTime = 0;
        _runTransition  = true;
        
        StartCooldown();
    }

    public void SetOcean()
    {
        SetState((int)AmbienceState.OceanVoid);
    }

    /// <summary>
    /// Swap Mainland Track When Tile Tracker Changes
    /// </summary>
    /// <param name="tile"></param>
    private void MainlandSwitch(GroundTile tile)
    {
        // Only a change of tracker swaps tracks, but the id is stored before the range check, so
        // an out-of-range tracker is remembered without a swap.
        if(_trackerId == tile.AudioTrackerIndex) { return; }
        _trackerId = tile.AudioTrackerIndex;

        if(_trackerId >= _mainlandClips.Count) { return; }

        _last = _manager.Outputs.AmbientMain[_currentMainIndex];
        // Alternates round-robin over the main sources; with two sources, index 1 becomes 0 and 0
        // becomes 1.
        _currentMainIndex = ++_currentMainIndex % _manager.Outputs.AmbientMain.Count;

        _next = _manager.Outputs.AmbientMain[_currentMainIndex];

        _currentLastVolume = _last.volume;
        _currentNextVolume = _next.volume;        
        
        _next.clip = _mainlandClips[_trackerId];
        // A random start sample keeps repeated visits to a track from always opening at the same
        // point.
        _next.timeSamples = Random.Range(0, _next.clip.samples);
        _next.Play();

        _transitionTimeMain = 0;
        _runMainSwap = true;
    }

    /// <summary>
    /// So We Don't Stack Call it
    /// </summary>
    private void MainTransition()
    {
        if(!_runMainSwap) { return; }

        if(_transitionTimeMain < 1) {
            _transitionTimeMain += Time.unscaledDeltaTime * _trasitionSpeed;

            SplitProfileUpdate(_transitionTimeMain);

            // Volumes lerp from values captured at swap start, giving a linear crossfade rather
            // than easing.
            _last.volume = Mathf.Lerp(_currentLastVolume, 0, _transitionTimeMain);
            _next.volume = Mathf.Lerp(_currentNextVolume, _profile.Curves[0].Evaluate(_curvePosition), _transitionTimeMain);

            return;
        }           
        
        // Clearing the clip lets AmbienceResumePlay skip the faded source.
        _last.Stop();
        _last.clip = null;

        _runMainSwap = false;
    }

    /// <summary>
    /// Reset Fast Scene Multi Trigger Spam Problem
    /// So It Plays Only After _retriggerTime + Time.time
    /// ChangeState Call + Cooldown
    /// </summary>
    private void StartCooldown()
    {
        _canTrigger = false;
        // Blocks retriggers for 0.2 s of scaled time after each state change, so fast tile
        // crossings do not restart transitions every frame.
        _retriggerTime = Time.time + 0.2f;
       
        _runCooldown = true;
    }

    /// <summary>
    /// Use Retrigger TimeCall
    /// </summary>
    private void CooldownUpdate()
    {
        if(!_runCooldown) { return; }

        if(Time.time > _retriggerTime) {
            _canTrigger   = true;
            _runCooldown = false;

            return;
        }
    }



    /// <summary>
    /// Use Zero Line Mix Point As A Reference 
    /// </summary>
    private float NextPoint()
    {
        // Curve positions by depth: Mainland 0.25, NearEdge 0.5, Edge 0.7, OceanVoid 1; Off
        // returns 0.
        switch(_state) {
            case AmbienceState.Mainland:
                return 0.25f;
            
            case AmbienceState.NearEdge:
                return 0.5f;
            
            case AmbienceState.Edge:
                return 0.7f;

            case AmbienceState.OceanVoid:
                return 1;

            default:
                return 0;
        }        
    }






    private void Debugger()
    {
        Debug.LogError($"State: {_state}");
    }
}
