/*
 * Drives a transform's rotation for an AnimatedRotation owner, which calls StartPlayback once and
 * then UpdatePlayback every frame. A play is a series of legs. SetNextTarget starts each leg: it
 * sets the start rotation and draws a random delay, and on later legs it raises OnTargetReached
 * and applies the rotation mode's rule to stop, loop or reverse. UpdateRotation waits out the
 * delay and raises the start callbacks once per leg. It then spins continuously, interpolates by
 * normalized time, or turns at a fixed angular rate. All reads and writes go through GetRotation
 * and SetRotation in the chosen space.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimatedRotationPlaybackModule
{
    private enum AnimationDurationMode { TimeToTarget, Speed }
    private enum AnimationSmoothMode { Disabled, Basic }
    private enum AnimationRotationMode { Constant, ToSingle, ToLooped, ToAndBackSingle, ToAndBackLooped }

    public AnimatedRotation ModuleOwner { get; set; }

    [Header("Playback")]
    [SerializeField] private float duration = 1f;
    [SerializeField] private AnimationSmoothMode smoothMode = AnimationSmoothMode.Basic;
    [SerializeField] private AnimationRotationMode rotationMode = AnimationRotationMode.ToAndBackLooped;

    /// <summary>
    /// Defaults to TimeToTarget. In Speed mode, duration is used as a turning rate in degrees per
    /// second for RotateTowards, not as a time in seconds.
    /// </summary>
    [SerializeField] private AnimationDurationMode durationMode;
    [SerializeField] private Space space = Space.Self;
    [SerializeField] private bool resetRotationOnPlay = true;

    [Space]
    [SerializeField] private Vector3 constantRotationAngle = new (0, 10, 0);
    [SerializeField] private bool useMaxConstantRotationAngleForRange;
    [SerializeField] private Vector3 maxConstantRotationAngle = new (0, 15, 0);
    [Space]
    [SerializeField] private Vector3 fromRotationAngle = new (0, 0, 0);
    [SerializeField] private Vector3 toRotationAngle = new (0, 90, 0);

    [Header("Delays")]
    [SerializeField] private ParticleSystem.MinMaxCurve delayBeforeStart = new (0);
    [SerializeField] private ParticleSystem.MinMaxCurve delayBeforeRotation = new (0);

    private bool isRotatingTo = true;
    private float rotationT;
    /// <summary>
    /// Start rotation for the TimeToTarget lerp, captured each time a leg begins.
    /// </summary>
    private Quaternion rotateFromState = Quaternion.identity;

    private float remainingDelay;
    
    /// <summary>
    /// Starts at -1 so the first SetNextTarget of a play makes it 0, which UpdateRotation checks to
    /// raise OnFirstRotationStarted.
    /// </summary>
    private int completedWaypoints = -1;
    private Vector3 finalConstantRotationAngle = Vector3.zero;

    private bool hasMovementFromWaypointStarted;

    private readonly AnimationCurve smoothCurve = CreateSmoothCurve();

    /// <summary>
    /// Time advances before the rotation step, so the first frame of a leg with no delay already
    /// has nonzero progress.
    /// </summary>
    public void UpdatePlayback(float deltaTime)
    {
        IncreaseTime(deltaTime);

        if (UpdateRotation(deltaTime))
        {
            SetNextTarget();
        }
    }

    public void StartPlayback()
    {
        ResetPlaybackState();
        SetNextTarget(true);

        // Overwrites the delay that SetNextTarget just drew, so the first leg waits the start
        // delay instead. MinMaxCurve.Evaluate gets random values for both the curve time and the
        // min/max blend.
        remainingDelay = delayBeforeStart.Evaluate(UnityEngine.Random.value, UnityEngine.Random.value);

        if (useMaxConstantRotationAngleForRange)
        {
            Vector3 min = constantRotationAngle;
            Vector3 max = maxConstantRotationAngle;

            // Each axis is drawn separately, once per play. With the defaults, y falls in 10..15
            // while x and z stay 0.
            finalConstantRotationAngle = new Vector3(UnityEngine.Random.Range(min.x, max.x), UnityEngine.Random.Range(min.y, max.y), UnityEngine.Random.Range(min.z, max.z));
        }
        else 
        {
            finalConstantRotationAngle = constantRotationAngle;
        }
    }

    private bool UpdateRotation(float deltaTime)
    {
        // The delay is counted down here; IncreaseTime leaves rotationT alone until it is over.
        if (remainingDelay > 0)
        {
            remainingDelay -= deltaTime;

            if (remainingDelay > 0)
            {
                return false;
            }
        }

        // Reset in SetNextTarget, so these callbacks fire as each leg starts, the first-rotation
        // one on the first leg of each play.
        if (!hasMovementFromWaypointStarted)
        {
            hasMovementFromWaypointStarted = true;
            if (completedWaypoints == 0)
            {
                ModuleOwner.CallbackModule.OnFirstRotationStarted.Invoke();
            }

            ModuleOwner.CallbackModule.OnRotationStarted.Invoke();
        }

        Quaternion currentRotation = GetRotation();
        bool rotationCompleted = false;

        Vector3 targetAngle = isRotatingTo ? toRotationAngle : fromRotationAngle;

        if (rotationMode == AnimationRotationMode.Constant)
        {
            // Right-multiplying applies the frame's step about the current rotation's own axes.
            // This branch never reports completion, so a Constant play stays on its first leg.
            currentRotation *= Quaternion.Euler(finalConstantRotationAngle * deltaTime);
        }
        else if (durationMode == AnimationDurationMode.TimeToTarget)
        {
            // With duration 2 and 0.5 s frames, rotationT goes 0.25, 0.5, 0.75, 1, so the leg
            // completes on the fourth frame. Basic reshapes that progress through the ease curve.
            float tProgress = smoothMode == AnimationSmoothMode.Basic ? smoothCurve.Evaluate(rotationT) : rotationT;

            currentRotation = Quaternion.Lerp(rotateFromState, Quaternion.Euler(targetAngle), tProgress);
            rotationCompleted = tProgress >= 1;
        }
        else if (duration > 0)
        {
            // Turns at most deltaTime * duration degrees toward the target, and completes when
            // Unity's approximate quaternion equality holds. With duration zero or less, Speed
            // mode leaves the rotation unchanged and the leg never completes.
            currentRotation = Quaternion.RotateTowards(currentRotation, Quaternion.Euler(targetAngle), deltaTime * duration);
            rotationCompleted = currentRotation == Quaternion.Euler(targetAngle);
        }

        SetRotation(currentRotation);
        return rotationCompleted;
    }

    private void IncreaseTime(float deltaTime)
    {
        // Progress only advances once the delay is over. With duration zero or less, rotationT
        // stays 0, so a TimeToTarget leg holds its start rotation.
        if (duration > 0 && remainingDelay <= 0)
        {
            rotationT += deltaTime / duration;
        }
    }

    private void SetNextTarget(bool justStarted = false)
    {
        completedWaypoints++;
        rotationT = 0;
        hasMovementFromWaypointStarted = false;
        
        // When called from StartPlayback, ResetPlaybackState has just set isRotatingTo to true, so
        // with resetRotationOnPlay the first leg starts from fromRotationAngle. Otherwise the leg
        // starts from the transform's current rotation.
        rotateFromState = justStarted && resetRotationOnPlay
                ? isRotatingTo ? Quaternion.Euler(fromRotationAngle) : Quaternion.Euler(toRotationAngle)
                : GetRotation();

        if (!justStarted)
        {
            ModuleOwner.CallbackModule.OnTargetReached.Invoke();
        }

        if (!justStarted)
        {
            if (isRotatingTo)
            {
                switch (rotationMode)
                {
                    case AnimationRotationMode.ToSingle:
                        ModuleOwner.Stop();
                        break;
                    case AnimationRotationMode.ToLooped:
                        // Snaps back to the from angle and keeps isRotatingTo true, so the next
                        // leg runs from-to again. This runs after rotateFromState was captured
                        // above, so it replaces that start state.
                        TeleportRotation(fromRotationAngle);
                        break;
                    case AnimationRotationMode.ToAndBackSingle:
                        isRotatingTo = false;
                        break;
                    case AnimationRotationMode.ToAndBackLooped:
                        isRotatingTo = false;
                        break;
                }
            }
            else
            {
                switch (rotationMode)
                {
                    case AnimationRotationMode.ToAndBackSingle:
                        ModuleOwner.Stop();
                        break;
                    case AnimationRotationMode.ToAndBackLooped:
                        isRotatingTo = true;
                        break;
                }
            }
        }

        // Drawn even after ModuleOwner.Stop() is called, and drawn fresh for every leg.
        remainingDelay = delayBeforeRotation.Evaluate(UnityEngine.Random.value, UnityEngine.Random.value);
    }
    
    private void ResetPlaybackState()
    {
        isRotatingTo = true;
        rotationT = 0;

        completedWaypoints = -1;
        remainingDelay = 0;

        if (resetRotationOnPlay)
        {
            SetRotation(fromRotationAngle);
        }
    }
    
    private void SetRotation(Vector3 rotationAngles)
    {
        SetRotation(Quaternion.Euler(rotationAngles));
    }

    /// <summary>
    /// Space.World writes rotation, otherwise localRotation. GetRotation reads the same property,
    /// so both stay in one space.
    /// </summary>
    private void SetRotation(Quaternion rotation)
    {
        if (space == Space.World)
        {
            ModuleOwner.AnimateTransform.rotation = rotation;
        }
        else
        {
            ModuleOwner.AnimateTransform.localRotation = rotation;
        }
    }
    
    private Quaternion GetRotation()
    {
        return space == Space.World ? ModuleOwner.AnimateTransform.rotation : ModuleOwner.AnimateTransform.localRotation;
    }
    
    private void TeleportRotation(Vector3 angle)
    {
        SetRotation(angle);
        rotateFromState = Quaternion.Euler(angle);
    }
    
    /// <summary>
    /// Zero tangents at both keys give an ease-in and ease-out from 0 at time 0 to height at time
    /// 1.
    /// </summary>
    private static AnimationCurve CreateSmoothCurve(float height = 1f)
    {
        AnimationCurve smoothCurve = new ();
        smoothCurve.AddKey(new Keyframe(0, 0, 0, 0));
        smoothCurve.AddKey(new Keyframe(1, height, 0, 0));
        
        return smoothCurve;
    }
}
