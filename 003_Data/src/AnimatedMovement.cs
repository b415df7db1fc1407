/*
 * Moves a transform along waypoints by handing the playback module one time step per frame, but
 * only while playing and not paused. Play and Stop raise the callback events and keep the
 * inspector's playback toggle equal to the playing state. During play mode, OnValidate turns a
 * change of that toggle into a Play or Stop call. Awake gives the module its owner before OnEnable
 * can start playback.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves a transform along a list of waypoints through its playback module. Controls start, pause
/// and stop, and feeds the module a delta chosen by timeScale each frame.
/// </summary>
public class AnimatedMovement : MonoBehaviour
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

    [Header("Waypoints")]
    [SerializeField] private List<Transform> waypoints = new List<Transform>();
    [Tooltip("Waypoint 0 is only where playback starts; loops never come back to it.")]
    [SerializeField] private bool firstPointIsSpecial;

    [Header("Rotation")]
    [SerializeField] private bool followWaypointRotation;
    [SerializeField] private bool lookAtWaypoints;
    [Tooltip("Radians per second.")]
    [SerializeField] private float lookSpeed = 5f;

    [Header("Playback")]
    [SerializeField] private AnimatedMovementPlaybackModule playbackModule = new AnimatedMovementPlaybackModule();
    [SerializeField] private AnimatedMovementCallbackModule callbackModule = new AnimatedMovementCallbackModule();

    [Header("Control")]
    [SerializeField] private bool playbackToggle;

    private bool isPlaying;
    private bool isPaused;

    private bool lastPlaybackToggle;

    public AnimatedMovementCallbackModule CallbackModule => callbackModule;
    public Transform AnimateTransform => transformToAnimate;
    public List<Transform> Waypoints => waypoints;
    public bool FirstPointIsSpecial => firstPointIsSpecial;
    /// <summary>
    /// Rotation is blended from one waypoint's rotation to the next; ignored while LookAtWaypoints
    /// is on.
    /// </summary>
    public bool FollowWaypointRotation => followWaypointRotation;
    public bool LookAtWaypoints => lookAtWaypoints;
    public float LookSpeed => lookSpeed;

    private void Awake()
    {
        // Set before OnEnable runs, so the module already has its owner when OnEnable calls Play.
        playbackModule.ModuleOwner = this;

        // An empty field falls back to this object's own transform.
        if (!transformToAnimate)
            transformToAnimate = transform;
    }

    private void OnEnable()
    {
        isPlaying = false;
        // Both flags are cleared together, so OnValidate sees no change from this reset. Play sets
        // both back to true.
        lastPlaybackToggle = playbackToggle = false;

        if (startMode == AnimationStartMode.OnEnable)
            Play();
    }

    private void Update()
    {
        if (isPlaying && !isPaused)
        {
            // Any TimeScaleType value other than Delta and UnscaledDelta feeds the fixed time step
            // every frame, whatever the frame's real length.
            switch (timeScale)
            {
                case TimeScaleType.Delta:
                    playbackModule.UpdatePlayback(Time.deltaTime);
                    break;
                case TimeScaleType.UnscaledDelta:
                    playbackModule.UpdatePlayback(Time.unscaledDeltaTime);
                    break;
                default:
                    playbackModule.UpdatePlayback(Time.fixedDeltaTime);
                    break;
            }
        }
    }

    /// <summary>
    /// Needs at least one waypoint; with none, playback does not start.
    /// </summary>
    public void Play()
    {
        // A second Play while already playing returns here, so StartPlayback and OnPlaybackStarted
        // run once per run.
        if (isPlaying)
            return;

        if (waypoints.Count == 0)
        {
            Debug.LogWarning($"{name} has no waypoints to move along.", gameObject);
            return;
        }

        isPlaying = true;
        // The toggle follows the state, so OnValidate does not read this as a user change and call
        // Play again.
        lastPlaybackToggle = playbackToggle = true;
        playbackModule.StartPlayback();

        callbackModule.OnPlaybackStarted.Invoke();
    }

    /// <summary>
    /// Called by the playback module when a non-looping path reaches its last waypoint.
    /// </summary>
    public void Stop()
    {
        if (!isPlaying)
            return;

        isPlaying = false;
        // Matches the toggle to the stopped state, so the inspector shows playback as off.
        lastPlaybackToggle = playbackToggle = false;
        callbackModule.OnPlaybackEnded.Invoke();
    }

    public void Pause()
    {
        if (!isPlaying || isPaused)
            return;

        isPaused = true;
    }

    public void UnPause()
    {
        if (!isPlaying || !isPaused)
            return;

        isPaused = false;
    }

    private void OnValidate()
    {
        if (Application.isPlaying)
        {
            // Acts only when the toggle differs from the last value seen. For example, ticking it
            // while stopped calls Play, which sets both flags true.
            if (lastPlaybackToggle == playbackToggle)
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
            // Outside play mode the toggle is forced off, so it is never saved as on.
            lastPlaybackToggle = playbackToggle = false;
        }
    }
}
