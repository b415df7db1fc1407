/*
 * Plays configured sounds for one object from several triggers: enabling, animation events, enter
 * and exit calls, and playback callbacks of an AnimatedMovement or AnimatedRotation. Awake
 * subscribes a handler for each callback whose SoundEvent is enabled. Each handler goes through
 * PlaySoundEvent, which skips the editor game state, empty or disabled events, and repeats when
 * playOnce is set. The screen flag sends the main sound through a plain clip play instead of the
 * positional trigger sound.
 */
using UnityEngine;

public class TriggerSoundHolder : MonoBehaviour
{
    #region UI bools
    /// <summary>
    /// When true, the main sound plays as a clip through Sound.PlayClip rather than at this
    /// object's position.
    /// </summary>
    public bool screen;

    public bool playOnEnabled;
    /// <summary>
    /// Applies to every event played through PlaySoundEvent or SoundEventOneshot, because they
    /// share one hasPlayed flag.
    /// </summary>
    public bool playOnce;
    public bool playOnEnter;
    public bool playOnExit;
    #endregion

    #region display references
    public AnimatedMovement animatedMovement;

    public AnimatedRotation animatedRotation;

    public CallbackSoundEvents movementEvents;
    public CallbackSoundEvents rotationEvents;
    #endregion


    /// <summary>
    /// Set by the first successful play when playOnce is on, and never cleared in this class. Once
    /// onEnter has played, onExit is blocked too.
    /// </summary>
    private bool hasPlayed;
    #region Simple Sound

    public SoundEvent soundEvent;
    
    public SoundEvent onEnterSound;
    public SoundEvent onExitSound;


    #endregion

    #region MonoBehaviour monwith warnings
    private void OnEnable()
    {
        if (!playOnEnabled)
            return;

        if(screen)
            UIEventSound();
        else
            PlaySoundEvent(soundEvent);
    }

    void Awake()
    {
        AddListeners();
    }
    #endregion

    #region AnimatorTriggers

    public void UIEventSound()
    {
        // Checks only that a sound with clips is assigned. soundEnabled, playOnce and the editor
        // state are not consulted here.
        if (!soundEvent.sound || soundEvent.sound.Clips.IsNullOrEmpty())
            return;

        Sound.PlayClip(soundEvent.sound);
    }

    public void AnimationEventSound()
    {
        if (screen)
            UIEventSound();
        else
            PlaySoundEvent(soundEvent);
    }

    public void AnimationEventSoundByIndex(int index)
    {
        // Skips the enabled, once and editor checks and passes the index straight to SoundManager.
        SoundManager.I.PlayTriggerSound(soundEvent.sound, transform.position, index);
    }

    public void AnimationEventSoundByGroupIndex(int index)
    {
        // Index 0 selects the enter sound. Any other value, including a negative one, selects the
        // exit sound.
        SoundManager.I.PlayTriggerSound(index == 0 ? onEnterSound.sound : onExitSound.sound, transform.position);
    }

    public void PlayOnEnter()
    {
        if (!playOnEnter)
            return;

        PlaySoundEvent(onEnterSound);
    }

    public void PlayOnExit()
    {
        if (!playOnExit)
            return;

        PlaySoundEvent(onExitSound);
    }

    /// <summary>
    /// The parameter hides the field of the same name, so all checks apply to the event passed in.
    /// </summary>
    private void PlaySoundEvent(SoundEvent soundEvent)
    {
        if (GameManager.I.currentGameState == GameState.Editor)
            return;

        if (!soundEvent.soundEnabled || !soundEvent.sound || soundEvent.sound.Clips.IsNullOrEmpty())
            return;

        if (hasPlayed)
            return;
        

        // The flag is set only after every check passes, so a disabled or empty event does not use
        // up a playOnce holder. For example, with playOnce on, the first valid call plays and the
        // second returns at the hasPlayed check.
        if (playOnce)
            hasPlayed = true;

        SoundManager.I.PlayTriggerSound(soundEvent.sound, transform.position);
    }


    /// <summary>
    /// Uses the same checks as PlaySoundEvent but plays through Sound.PlaySound instead of
    /// SoundManager.PlayTriggerSound.
    /// </summary>
    public void SoundEventOneshot(SoundEvent soundEvent)
    {
        if (GameManager.I.currentGameState == GameState.Editor)
            return;

        if (!soundEvent.soundEnabled || !soundEvent.sound || soundEvent.sound.Clips.IsNullOrEmpty())
            return;

        if (hasPlayed)
            return;

        if (playOnce)
            hasPlayed = true;

        Sound.PlaySound(soundEvent.sound, transform.position);
    }

    /// <summary>
    /// Plays at the given point rather than at this object, and ignores playOnce and the editor
    /// state.
    /// </summary>
    public void SpawnObjectSound(Vector3 target)
    {
        if (!soundEvent.sound || soundEvent.sound.Clips.IsNullOrEmpty())
            return;

        if (!soundEvent.soundEnabled)
            return;

        if (!soundEvent.sound)
            return;


        SoundManager.I.PlayTriggerSound(soundEvent.sound, target);
    }
    #endregion


    #region AnimatedEvents
    #region Movement Module

    /// <summary>
    /// Each subscriber attaches its response only when the toggle is true. AddListeners passes each
    /// event's soundEnabled value as read in Awake.
    /// </summary>
    public void OnMovementPlaybackStarted(bool toggle)
    {
        if (!toggle)
            return;

        animatedMovement.CallbackModule.OnPlaybackStarted.AddListener(OnMovementPlaybackStartedResponse);
    }

    /// <summary>
    /// PlaySoundEvent checks soundEnabled again at play time, so turning it off later silences the
    /// sound while the listener stays attached.
    /// </summary>
    void OnMovementPlaybackStartedResponse()
    {
        PlaySoundEvent(movementEvents.onPlaybackStarted);
    }

    public void OnMovementFirst(bool toggle)
    {
        if (!toggle)
            return;

        animatedMovement.CallbackModule.OnFirstMovementStarted.AddListener(OnMovementFirstResponse);
    }

    void OnMovementFirstResponse()
    {
        PlaySoundEvent(movementEvents.onFirst);
    }

    public void OnMovementStarted(bool toggle)
    {
        if (!toggle)
            return;

        animatedMovement.CallbackModule.OnMovementStarted.AddListener(OnMovementStartedResponse);
    }

    void OnMovementStartedResponse()
    {
        PlaySoundEvent(movementEvents.movementRotationStarted);
    }

    public void OnMovementReached(bool toggle)
    {
        if (!toggle)
            return;

        animatedMovement.CallbackModule.OnWaypointReached.AddListener(OnMovementReachedResponse);
    }

    void OnMovementReachedResponse()
    {
        PlaySoundEvent(movementEvents.onReached);
    }

    public void OnMovementPlaybackEnded(bool toggle)
    {
        if (!toggle)
            return;

        animatedMovement.CallbackModule.OnPlaybackEnded.AddListener(OnMovementPlaybackEndedResponse);

    }

    void OnMovementPlaybackEndedResponse()
    {
        PlaySoundEvent(movementEvents.onEnded);
    }
    #endregion
    #region Rotation Module
    /// <summary>
    /// Mirrors the movement subscribers, except that the first sound hooks OnFirstRotationStarted
    /// and the reached sound hooks OnTargetReached.
    /// </summary>
    public void OnRotationPlaybackStarted(bool toggle)
    {
        if (!toggle)
            return;

        animatedRotation.CallbackModule.OnPlaybackStarted.AddListener(OnRotationPlaybackStartedResponse);
    }

    void OnRotationPlaybackStartedResponse()
    {
        PlaySoundEvent(rotationEvents.onPlaybackStarted);
    }

    public void OnRotationFirst(bool toggle)
    {
        if (!toggle)
            return;

        animatedRotation.CallbackModule.OnFirstRotationStarted.AddListener(OnRotationFirstResponse);
    }

    void OnRotationFirstResponse()
    {
        PlaySoundEvent(rotationEvents.onFirst);
    }

    public void OnRotationStarted(bool toggle)
    {
        if (!toggle)
            return;

        animatedRotation.CallbackModule.OnRotationStarted.AddListener(OnRotationStartedResponse);
    }

    void OnRotationStartedResponse()
    {
        PlaySoundEvent(rotationEvents.movementRotationStarted);
    }

    public void OnRotationReached(bool toggle)
    {
        if (!toggle)
            return;

        animatedRotation.CallbackModule.OnTargetReached.AddListener(OnRotationReachedResponse);
    }

    void OnRotationReachedResponse()
    {
        PlaySoundEvent(rotationEvents.onReached);
    }

    public void OnRotationPlaybackEnded(bool toggle)
    {
        if (!toggle)
            return;

        animatedRotation.CallbackModule.OnPlaybackEnded.AddListener(OnRotationPlaybackEndedResponse);

    }

    void OnRotationPlaybackEndedResponse()
    {
        PlaySoundEvent(rotationEvents.onEnded);
    }

    #endregion
    #endregion

    #region Initializers
    /// <summary>
    /// Subscribes only for components already assigned when Awake runs. A component found later by
    /// TryGetMovementComponent or TryGetRotationComponent gets no listeners.
    /// </summary>
    private void AddListeners()
    {
        if (animatedMovement)
        {
            OnMovementPlaybackStarted(movementEvents.onPlaybackStarted.soundEnabled);
            OnMovementFirst(movementEvents.onFirst.soundEnabled);
            OnMovementStarted(movementEvents.movementRotationStarted.soundEnabled);
            OnMovementReached(movementEvents.onReached.soundEnabled);
            OnMovementPlaybackEnded(movementEvents.onEnded.soundEnabled);
        }

        if (animatedRotation)
        {
            OnRotationPlaybackStarted(rotationEvents.onPlaybackStarted.soundEnabled);
            OnRotationFirst(rotationEvents.onFirst.soundEnabled);
            OnRotationStarted(rotationEvents.movementRotationStarted.soundEnabled);
            OnRotationReached(rotationEvents.onReached.soundEnabled);
            OnRotationPlaybackEnded(rotationEvents.onEnded.soundEnabled);
        }
    }
    #endregion

    /// <summary>
    /// Starts as Simple. The two finders below switch it to MovementRotation when they find a
    /// component.
    /// </summary>
    public SoundHolderViewType displaySelect = SoundHolderViewType.Simple;
    public void TryGetMovementComponent()
    {
        // A component that is already assigned is kept, and displaySelect is left unchanged.
        if(animatedMovement)
            return;

        if (TryGetComponent(out animatedMovement))
            displaySelect = SoundHolderViewType.MovementRotation;
    }

    public void TryGetRotationComponent()
    {
        if(animatedRotation)
            return;

        if (TryGetComponent(out animatedRotation))
            displaySelect = SoundHolderViewType.MovementRotation;
    }

    /// <summary>
    /// These use Unity's object-to-bool conversion, so a missing or destroyed component reads as
    /// false.
    /// </summary>
    public bool AnimatedMovementFound() => animatedMovement;
    public bool AnimatedRotationFound() => animatedRotation;
}
