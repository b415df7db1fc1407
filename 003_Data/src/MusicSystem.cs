/*
 * Runs the level's music. A timer loop in OnUpdate plays the current playlist's tracks one after
 * another, with MusicTimeKeeper deciding when the next track is due and pause events pushing that
 * deadline later. Volume is shaped in two ways: coroutines fade the AudioSource volumes of the
 * menu and game music outputs (state dynamics and shark ducking), while the portal screen and boss
 * crossfades drive mixer parameters. OnInitialize must run first, because it subscribes to pause
 * events and sets the starting mixer values. OnUpdate is a public method rather than Unity's
 * Update, so it runs only when other code calls it.
 */
using System.Collections;
using Sirenix.OdinInspector;
using UnityEngine;

public class MusicSystem : AudioComponent
{
    [SerializeField] private MusicSystemSettings _settings;
    [SerializeField] private MusicTimeKeeper _timeKeeper;
    
    private MusicData _currentPlaylist;
    private Coroutine _musicFadeRoutine, _bossFightFadeRoutine;
    private float _gameplayVolume, _mainMenuVolume;
    /// <summary>
    /// Both mix targets start at -80, the floor of a Unity mixer in decibels; OnPortalScreen
    /// overwrites them.
    /// </summary>
    private float portalMixTarget = -80f;
    private float musicMixTarget = -80f;
    
    private int _currentTrackIndex;
    /// <summary>
    /// Set while the music is ducked for sharks and cleared when it is restored; it gates both
    /// shark methods.
    /// </summary>
    private bool _sharksDeployed;
    
    private bool _musicPlaying;
    /// <summary>
    /// Only StartLevelMusic reads this flag, so clearing it blocks new starts but does not stop
    /// music that is already playing.
    /// </summary>
    public bool CanStartMusic { get; set; } = true;
    
    private bool _runPortalTransition;
    private float _portalTransitionTime;
    
    public bool MusicInBackGround {get; set;}
    
    #region MonoBehaviour Functions
    
    public override void OnDestroy()
    {
        EventManager.Events.OnGamePaused.RemoveListener(OnGamePause);
        EventManager.Events.OnGameUnPaused.RemoveListener(OnGameUnpause);
        base.OnDestroy();
    }
    
    #endregion
    
    public override void OnInitialize(SoundManager manager)
    {
        base.OnInitialize(manager);
        EventManager.Events.OnGamePaused.AddListener(OnGamePause);
        EventManager.Events.OnGameUnPaused.AddListener(OnGameUnpause);
        
        // The music mix starts at its configured maximum and the filter starts off, before any
        // portal or boss fade reads these values.
        _manager.Settings.SetParameter(Sound.MUSIC_MIX, _settings.mixerMax);
        _manager.Settings.SetParameter(Sound.MUSIC_FILTER, Sound.MUSIC_FILTER_OFF);
        
        _timeKeeper.Initialise();
        _currentTrackIndex = 0;
    }
    
    public void OnUpdate()
    {
        PortalScreenTransition();
        
        // The portal transition runs before this check, so mix fades finish even while no music is
        // scheduled.
        if (!_musicPlaying) return;
        
        // Unscaled time keeps track scheduling independent of Time.timeScale; NextMusicTime starts
        // at 0, so the first update after StartLevelMusic plays a track at once.
        if (Time.unscaledTime > _timeKeeper.NextMusicTime)
        {
            PlayNextMusic(_currentPlaylist);
            // Must follow PlayNextMusic, which sets the period from the new clip: a 120 s track
            // with waitTime 5 schedules the next one 125 s later.
            _timeKeeper.SetNextMusicTime();
        }
    }

    private void PortalScreenTransition()
    {
        if (!_runPortalTransition) return;

        // The accumulated unscaled seconds, up to 1, are passed as the third argument each frame,
        // so the transition lasts about one second of real time.
        if (_portalTransitionTime < 1f)
        {
            _portalTransitionTime += Time.unscaledDeltaTime;
            _manager.Settings.SetParameterOverTime(Sound.PORTAL_MIX, portalMixTarget, _portalTransitionTime);
            _manager.Settings.SetParameterOverTime(Sound.MUSIC_MIX, musicMixTarget, _portalTransitionTime);
        }
        else _runPortalTransition = false;
    }

    public void OnPortalScreen(bool portalOpen)
    {
        // Opening the portal raises the portal mix and lowers the music; closing reverses this,
        // returning the music to mixerMax rather than FADER_UP.
        portalMixTarget = portalOpen ? Sound.FADER_UP : Sound.FADER_DOWN;
        musicMixTarget = portalOpen ? Sound.FADER_DOWN : _settings.mixerMax;
        
        _runPortalTransition = true;
        // Resetting the timer restarts the transition even if one is halfway through.
        _portalTransitionTime = 0;
    }

    public void StartLevelMusic()
    {
        // Ignored while music is already playing, so the time keeper is not reset mid-track.
        if (!CanStartMusic || _musicPlaying) return;
        _timeKeeper.ResetTimeKeeper();
        _musicPlaying = true;
    }

    public void EndMusic(float outro, float mainVol = 0f)
    {
        // With the flag cleared, OnUpdate stops scheduling further tracks.
        _musicPlaying = false;
        _manager.Outputs.GameMusic.Stop();
    }

    public void SharkAttackMusicFade(bool toggle = true)
    {
        // Only the first call does anything; later calls return early until StopSharksRoutine
        // clears the flag, or until SharkAttackEnd clears it one second after a call with toggle
        // false.
        if (_sharksDeployed) return;
        
        _sharksDeployed = true;
        
        // Stopping the previous fade stops two coroutines from writing the same output volumes at
        // once.
        if (_musicFadeRoutine != null)
        {
            StopCoroutine(_musicFadeRoutine);
            _musicFadeRoutine = null;
        }
        _musicFadeRoutine = StartCoroutine(toggle ? SharkAttackFadeIn() : SharkAttackEnd());
    }

    public void StopSharksRoutine()
    {
        // Acts only after a shark call has set the flag.
        if (!_sharksDeployed) return;
        _sharksDeployed = false;
        
        if (_musicFadeRoutine != null)
        {
            StopCoroutine(_musicFadeRoutine);
            _musicFadeRoutine = null;
        }
        _musicFadeRoutine = StartCoroutine(SharkAttackEnd());
    }

    public void ExecuteBossCrossfade(bool start)
    {
        // The crossfade reads the current mixer values, so a start and a stop issued within its
        // 0.3 s blend smoothly into each other.
        if (_bossFightFadeRoutine != null)
        {
            StopCoroutine(_bossFightFadeRoutine);
            _bossFightFadeRoutine = null;
        }
        _bossFightFadeRoutine = StartCoroutine(BossFightCrossfade(start));
    }

    public void SelectPlaylist(MusicData playlist)
    {
        // A playlist whose tracks fail the IsNullOrEmpty check is ignored, keeping the previous
        // playlist and index.
        if (playlist.tracks.IsNullOrEmpty()) return;

        _currentPlaylist = playlist;
        // Dungeon playlists start at a random track and the rest start at the first; with 5 tracks
        // the int Random.Range(0, 5) gives 0 to 4. The new playlist takes effect at the next
        // scheduled track.
        _currentTrackIndex = playlist.dungeonPlaylist ? Random.Range(0, playlist.tracks.Length) : 0;
    }
    
    /// <summary>
    /// Records when the pause began, so that unpausing can push NextMusicTime later by the paused
    /// span.
    /// </summary>
    private void OnGamePause() => _timeKeeper.GetPauseTime();

    private void OnGameUnpause() => _timeKeeper.RecalculateNextMusicTime();

    private void PlayNextMusic(MusicData playlist)
    {
        // A missing or empty playlist stops the music loop instead of indexing into an empty
        // array.
        if (!playlist || playlist.tracks.IsNullOrEmpty())
        {
            _musicPlaying = false;
            return;
        }

        _manager.Outputs.GameMusic.clip = _currentPlaylist.tracks[_currentTrackIndex];
        _timeKeeper.SetMusicPeriod(_currentPlaylist.tracks[_currentTrackIndex]);
        _manager.Outputs.GameMusic.Play();
        // Wraps back after the last track, so with 3 tracks the index runs 0, 1, 2, 0.
        _currentTrackIndex = (_currentTrackIndex + 1) % playlist.tracks.Length;
    }

    private void PauseToggle(bool pauseState)
    {
        // Pausing the output and recording the pause time together keep the schedule in step with
        // the paused clip.
        _musicPlaying = !pauseState;
        if (pauseState)
        {
            _manager.Outputs.GameMusic.Pause();
            OnGamePause();
        }
        else
        {
            _manager.Outputs.GameMusic.UnPause();
            OnGameUnpause();
        }
    }
    
    #region Level Dynamics

    public void MusicDynamics(AudioStateControl.AudioStates newState, float duration = 0.6f)
    {
        // MainMenu sets targets of 0.4 for the menu and minVolume for the game; Gameplay and
        // Inventory set minVolume for the menu and maxVolume for the game. Any other state keeps
        // the previous targets, but the fade still runs toward them.
        switch (newState)
        {
            case AudioStateControl.AudioStates.MainMenu:
                SetMusicDynamics(0.4f, _settings.minVolume);
                break;
            
            case AudioStateControl.AudioStates.Gameplay:
                SetMusicDynamics(_settings.minVolume, _settings.maxVolume);
                break;

            case AudioStateControl.AudioStates.Inventory:
                SetMusicDynamics(_settings.minVolume, _settings.maxVolume);
                break;
        }
        
        MusicFade(duration);
    }
    
    private void SetMusicDynamics(float menuVol, float gameVol)
    {
        _mainMenuVolume = menuVol;
        _gameplayVolume = gameVol;
    }
    #endregion
    
    private void MusicFade(float duration)
    {
        if (_musicFadeRoutine != null)
        {
            StopCoroutine(_musicFadeRoutine);
            _musicFadeRoutine = null;
        }
        
        // The targets are captured when the coroutine starts, so later SetMusicDynamics calls take
        // effect only on the next fade.
        _musicFadeRoutine = StartCoroutine(MusicFader(_mainMenuVolume, _gameplayVolume, duration));
    }
    
    #region Crossfade Routines
    
    private IEnumerator MusicFader(float menuTargetVolume, float gameTargetVolume, float time)
    {
        var menuStartVolume = _manager.Outputs.MenuMusic.volume;
        var gameStartVolume = _manager.Outputs.GameMusic.volume;
        var t = 0f;
        
        while (t < 1f)
        {
            // t advances by the elapsed fraction of the duration: with time 0.6 at 60 fps, each
            // frame adds about 0.028, so the fade takes about 36 frames.
            t += Time.unscaledDeltaTime / time;
            
            // Mathf.Lerp clamps its factor to the 0 to 1 range, so no curve value can push the
            // volume past its start or target.
            _manager.Outputs.MenuMusic.volume = Mathf.Lerp(menuStartVolume, menuTargetVolume, _settings.fadeCurve.Evaluate(t));
            _manager.Outputs.GameMusic.volume = Mathf.Lerp(gameStartVolume, gameTargetVolume, _settings.fadeCurve.Evaluate(t));
            
            yield return null;
        }
        // Clearing the handle marks that no fade is running now.
        _musicFadeRoutine = null;
    }
    
    private IEnumerator BossFightCrossfade(bool startMusic)
    {
        // Fixed 0.3 s of unscaled time with a linear blend; starting lowers the main mix to -80
        // and raises the boss mix to -12, and stopping returns them to mixerMax and -80.
        var duration = 0.3f;
        var t = 0f;
        // The start values are read from the mixer, so an interrupted crossfade continues from
        // wherever it stopped.
        var currentMain = _manager.Settings.GetParameter(Sound.MUSIC_MIX);
        var currentBoss = _manager.Settings.GetParameter(Sound.BOSS_MUSIC_MIX);
        
        while (t < 1f)
        {
            t += Time.unscaledDeltaTime / duration;

            if (startMusic)
            {
                _manager.Settings.SetParameter(Sound.MUSIC_MIX, Mathf.Lerp(currentMain, -80f, t));
                _manager.Settings.SetParameter(Sound.BOSS_MUSIC_MIX, Mathf.Lerp(currentBoss, -12f, t));
            }
            else
            {
                _manager.Settings.SetParameter(Sound.MUSIC_MIX, Mathf.Lerp(currentMain, _settings.mixerMax, t));
                _manager.Settings.SetParameter(Sound.BOSS_MUSIC_MIX, Mathf.Lerp(currentBoss, -80f, t));
            }
            
            yield return null;
        }

        _bossFightFadeRoutine = null;
    }
    
    private IEnumerator SharkAttackFadeIn()
    {
        var menuStartVolume = _manager.Outputs.MenuMusic.volume;
        var gameStartVolume = _manager.Outputs.GameMusic.volume;
        var t = 0f;
        // The flag stays set while ducked, so later shark calls are ignored until
        // StopSharksRoutine restores the music.
        _sharksDeployed = true;

        while (t < 1f)
        {
            // Ducks both outputs to silence over 0.1 s of unscaled time.
            t += Time.unscaledDeltaTime / 0.1f;
            _manager.Outputs.MenuMusic.volume = Mathf.Lerp(menuStartVolume, 0f, _settings.fadeCurve.Evaluate(t));
            _manager.Outputs.GameMusic.volume = Mathf.Lerp(gameStartVolume, 0f, _settings.fadeCurve.Evaluate(t));
            
            yield return null;
        }
        _musicFadeRoutine = null;
    }
    
    private IEnumerator SharkAttackEnd()
    {
        // The start volumes are captured before the wait, so any volume changes made during that
        // second are overwritten by the fade.
        var menuStartVolume = _manager.Outputs.MenuMusic.volume;
        var gameStartVolume = _manager.Outputs.GameMusic.volume;
        var t = 0f;

        // WaitForSeconds uses scaled time, unlike the fade that follows, so a timeScale of 0 holds
        // the coroutine here.
        yield return new WaitForSeconds(1f);
        _sharksDeployed = false;
        
        while (t < 1f)
        {
            t += Time.unscaledDeltaTime / 0.6f;
            // Restores the targets last set by MusicDynamics; both stay 0 until MusicDynamics
            // first runs.
            _manager.Outputs.MenuMusic.volume = Mathf.Lerp(menuStartVolume, _mainMenuVolume, _settings.fadeCurve.Evaluate(t));
            _manager.Outputs.GameMusic.volume = Mathf.Lerp(gameStartVolume, _gameplayVolume, _settings.fadeCurve.Evaluate(t));
            
            yield return null;
        }
        _musicFadeRoutine = null;
    }
    
    #endregion
    
    public void PopUpAudioSwitch(bool open)
    {
    }
}
