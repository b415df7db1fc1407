/*
 * Holds the UnityEvents for AnimatedRotation playback, exposed as read-only properties so
 * listeners are added to the serialized event objects.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class AnimatedRotationCallbackModule
{
    [Header("Use this also for Sound or Spawners")]
    [SerializeField] private UnityEvent onPlaybackStarted;
    
    [Tooltip("After a 'Delay before start'")]
    [SerializeField] private UnityEvent onFirstRotationStarted;
    
    [SerializeField] private UnityEvent onRotationStarted;
    [SerializeField] private UnityEvent onTargetReached;
    
    /// <summary>
    /// AnimatedRotation.Stop raises this only when playback was running.
    /// </summary>
    [SerializeField] private UnityEvent onPlaybackEnded;

    public UnityEvent OnPlaybackStarted => onPlaybackStarted;
    public UnityEvent OnFirstRotationStarted => onFirstRotationStarted;
    public UnityEvent OnRotationStarted => onRotationStarted;
    public UnityEvent OnTargetReached => onTargetReached;
    public UnityEvent OnPlaybackEnded => onPlaybackEnded;
}
