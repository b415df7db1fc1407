/*
 * Starts, stops and pauses a rotation animation whose per-frame work is done by a serialized
 * AnimatedRotationPlaybackModule. It feeds the module a delta time chosen by timeScale and raises
 * start and end events through its callback module. An inspector toggle starts or stops playback
 * by hand in play mode.
 */
using UnityEngine;

public class AnimatedRotation : MonoBehaviour
{
    public enum AnimationStartMode
    {
        OnEnable,
        Manual
    }

    [Space]
    [SerializeField] private Transform transformToAnimate;
    [SerializeField] private AnimationStartMode startMode;
    [SerializeField] private TimeScaleType timeScale;


    [Header("Playback")]
    [SerializeField] private AnimatedRotationPlaybackModule playbackModule;
    [SerializeField] private AnimatedRotationCallbackModule callbackModule;
    
    [Header("Control")]
    [SerializeField] private bool playbackToggle;

    private bool isPlaying;
    private bool isPaused;
    
    /// <summary>
    /// Holds the toggle's previous value, so OnValidate can tell an inspector edit from a change
    /// made by Play or Stop.
    /// </summary>
    private bool lastPlaybackToggle;
    public AnimatedRotationCallbackModule CallbackModule => callbackModule;
    public Transform AnimateTransform => transformToAnimate;


    private void Awake()
    {
        // The module needs its owner before playback starts.
        playbackModule.ModuleOwner = this;

        if (!transformToAnimate)
            transformToAnimate = transform;
    }

    private void OnEnable()
    {
        // Each enable starts from a stopped state, so OnEnable mode replays after the object is
        // re-enabled.
        isPlaying = false;
        lastPlaybackToggle = playbackToggle = false;
        
        if (startMode == AnimationStartMode.OnEnable)
            Play();
    }

    private void Update()
    {
        if (isPlaying && !isPaused)
        {
            switch (timeScale)
            {
                case TimeScaleType.Delta:
                    playbackModule.UpdatePlayback(Time.deltaTime);    
                    break;
                case TimeScaleType.UnscaledDelta:
                    playbackModule.UpdatePlayback(Time.unscaledDeltaTime);    
                    break;
                // Any other time scale value uses fixedDeltaTime even though this runs in Update.
                default:
                    playbackModule.UpdatePlayback(Time.fixedDeltaTime);    
                    break;
            }
        }
    }

    public void Play()
    {
        // Repeat calls while playing do nothing, so StartPlayback and the started event run once
        // per playback.
        if(isPlaying)
            return;

        isPlaying = true;
        lastPlaybackToggle = playbackToggle = true;
        playbackModule.StartPlayback();
        
        callbackModule.OnPlaybackStarted.Invoke();
    }

    public void Stop()
    {
        if (!isPlaying)
            return;

        isPlaying = false;
        lastPlaybackToggle = playbackToggle = false;
        callbackModule.OnPlaybackEnded.Invoke();
    }

    public void Pause()
    {
        if(!isPlaying || isPaused)
            return;

        isPaused = true;
    }

    public void UnPause()
    {
        if(!isPlaying || !isPaused)
            return;

        isPaused = false;
    }

    public void SetStartMode(AnimationStartMode startMode)
    {
        this.startMode = startMode;
    }

    public void SetTimeScale(TimeScaleType timeScaleType)
    {
        timeScale = timeScaleType;
    }
    

    /// <summary>
    /// In play mode a changed toggle starts or stops playback; outside play mode the toggle is kept
    /// off.
    /// </summary>
    private void OnValidate()
    {
        if (Application.isPlaying)
        {
            if(lastPlaybackToggle == playbackToggle)
                return;

            if (playbackToggle && !isPlaying)
            {
                Play();
            }
            else if (!playbackToggle && isPlaying)
            {
                Stop();
            }
            lastPlaybackToggle = playbackToggle;

        }
        else
        {
            lastPlaybackToggle = playbackToggle =  false;
        }
    }
}
