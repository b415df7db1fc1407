using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// AnimatedMovement raises OnPlaybackStarted from Play and OnPlaybackEnded from Stop; the playback
/// module raises the movement and waypoint events. Listeners run inside those calls.
/// </summary>
[Serializable]
public class AnimatedMovementCallbackModule
{
    [Header("Use this also for Sound or Spawners")]
    [SerializeField] private UnityEvent onPlaybackStarted = new UnityEvent();

    [Tooltip("After a 'Delay before start'")]
    [SerializeField] private UnityEvent onFirstMovementStarted = new UnityEvent();

    [SerializeField] private UnityEvent onMovementStarted = new UnityEvent();
    [SerializeField] private UnityEvent onWaypointReached = new UnityEvent();

    [SerializeField] private UnityEvent onPlaybackEnded = new UnityEvent();

    public UnityEvent OnPlaybackStarted => onPlaybackStarted;
    public UnityEvent OnFirstMovementStarted => onFirstMovementStarted;
    public UnityEvent OnMovementStarted => onMovementStarted;
    public UnityEvent OnWaypointReached => onWaypointReached;
    public UnityEvent OnPlaybackEnded => onPlaybackEnded;
}
