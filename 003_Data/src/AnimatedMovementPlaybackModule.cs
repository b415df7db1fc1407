/*
 * Moves an object along the owner's waypoint list one segment at a time. StartPlayback resets the
 * shared index, progress and delay fields and picks the first target. After that, the owner calls
 * UpdatePlayback each frame. That call advances segment progress, optionally turns the transform
 * toward the target and moves it. On arrival it calls SetNextWaypoint, which picks the next target
 * by loop mode. Segments are timed by a duration spread over the path, a duration per segment, or
 * a speed, and can be eased with a zero-tangent curve.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimatedMovementPlaybackModule
{
    /// <summary>
    /// In Speed mode, duration is a maximum speed in units per second. The two time modes treat it
    /// as seconds, either for the whole waypoint list or for each segment.
    /// </summary>
    private enum AnimationDurationMode
    {
        TimeForFull,
        TimeForSegment,
        Speed
    }

    public enum AnimationLoopMode
    {
        Disabled,
        ClosePath,
        BackAndForth,
        Teleport,
    }

    private enum AnimationSmoothMode
    {
        Disabled,
        Basic
    }

    [HeaderAttribute("Playback")]
    [SerializeField] private float duration = 1;
    [SerializeField] private AnimationDurationMode durationMode;

    [SerializeField] private AnimationLoopMode loopMode;

    [SerializeField] private AnimationSmoothMode smoothMode = AnimationSmoothMode.Basic;
    [SerializeField] private bool resetPositionOnPlay = true;


    /// <summary>
    /// Each delay is sampled when it is armed, using two random values, so a range mode can give a
    /// different wait each time.
    /// </summary>
    [HeaderAttribute("Delays")]
    [SerializeField] private ParticleSystem.MinMaxCurve delayBeforeStart = new ParticleSystem.MinMaxCurve(0);
    [SerializeField] private ParticleSystem.MinMaxCurve delayBeforeNextWaypoint = new ParticleSystem.MinMaxCurve(0);


    public AnimatedMovement ModuleOwner { get; set; }
    public AnimationLoopMode LoopMode => loopMode;
    

    /// <summary>
    /// Index into the owner's waypoints of the point currently being moved to.
    /// </summary>
    private int toWaypointIndex;
    /// <summary>
    /// Segment progress, 0 at the start and 1 or more at the end in the time modes; Speed mode
    /// never advances it.
    /// </summary>
    private float waypointT;
    private float remainingDelay;
    private bool hasMovementFromWaypointStarted;
    

    private bool isGoingForward = true;
    private Vector3 moveFromPoint = Vector3.zero;
    private Quaternion startPointRotation = Quaternion.identity;

    /// <summary>
    /// Starts at -1 so the SetNextWaypoint call made by StartPlayback brings it to 0. That marks
    /// the first segment for OnFirstMovementStarted.
    /// </summary>
    private int completedWaypoints = -1;
    private Vector3 movementVelocity = Vector3.zero;

    private readonly AnimationCurve smoothCurve = CreateSmoothCurve();
    
    
    /// <summary>
    /// Progress is advanced before movement reads it, and the next target is chosen only after this
    /// frame's move reports arrival.
    /// </summary>
    public void UpdatePlayback(float deltaTime)
    {
        IncreaseTime(deltaTime);
        LookAtWaypoint(deltaTime);

        if(UpdateMovement(deltaTime))
            SetNextWaypoint();
        
    }

    /// <summary>
    /// SetNextWaypoint(true) moves the target on from index 0 and arms the between-waypoint delay;
    /// the next line replaces that delay with the start delay.
    /// </summary>
    public void StartPlayback()
    {
        ResetPlaybackState();
        
        SetNextWaypoint(true);
        remainingDelay = delayBeforeStart.Evaluate(UnityEngine.Random.value, UnityEngine.Random.value);
    }

    private void LookAtWaypoint(float deltaTime)
    {
        // Turns forward toward the target by at most LookSpeed times deltaTime radians per frame;
        // a zero magnitude change alters only direction.
        if (!ModuleOwner.LookAtWaypoints)
            return;

        var currentDir = ModuleOwner.Waypoints[toWaypointIndex].position - ModuleOwner.AnimateTransform.position;
        var rotatedDir = Vector3.RotateTowards(ModuleOwner.AnimateTransform.forward, currentDir, ModuleOwner.LookSpeed * deltaTime, 0);
        ModuleOwner.AnimateTransform.rotation = Quaternion.LookRotation(rotatedDir);
    }

    private bool UpdateMovement(float deltaTime)
    {
        if (remainingDelay > 0)
        {
            remainingDelay -= deltaTime;
            if (remainingDelay > 0)
                return false;
        }
        
        // Start callbacks fire once per segment, on the first frame after its delay ends.
        if (!hasMovementFromWaypointStarted)
        {
            hasMovementFromWaypointStarted = true;
            
            if(completedWaypoints == 0)
                ModuleOwner.CallbackModule.OnFirstMovementStarted.Invoke();
            
            ModuleOwner.CallbackModule.OnMovementStarted.Invoke();
        }

        Vector3 targetPoint = ModuleOwner.Waypoints[toWaypointIndex].position;
        
        Vector3 newPosition;
        bool reachedCurrentWaypoint;
        
        if (durationMode != AnimationDurationMode.Speed)
        {
            // Time modes lerp from the segment origin to the target, easing progress first when
            // smoothing is on. Arrival is when raw progress reaches 1, and Lerp clamps any
            // overshoot.
            var durationT = smoothMode == AnimationSmoothMode.Basic ? smoothCurve.Evaluate(waypointT) : waypointT;
            newPosition = Vector3.Lerp(moveFromPoint, targetPoint, durationT);
            reachedCurrentWaypoint = waypointT >= 1;
        }
        else
        {
            var currentPosition = ModuleOwner.AnimateTransform.position; 
            
            if (smoothMode == AnimationSmoothMode.Basic)
            {
                // The smoothing time is 20% of duration, held between 0.15 and 0.2. Duration 5
                // gives 1.0, clamped to 0.2, and duration 0.5 gives 0.1, raised to 0.15. Duration
                // also caps the speed.
                float smoothTime = Mathf.Clamp(duration * 0.2f, 0.15f, 0.2f);
                newPosition = Vector3.SmoothDamp(currentPosition, targetPoint, ref movementVelocity, smoothTime, duration);
            }
            else
            {
                // Zero or negative duration leaves the transform in place.
                newPosition = duration > 0 ? Vector3.MoveTowards(currentPosition, targetPoint, deltaTime * duration) : currentPosition;
            }

            // A squared distance of 0.01 means within 0.1 units, so smoothed movement counts as
            // arrived without landing exactly.
            reachedCurrentWaypoint = (newPosition - targetPoint).sqrMagnitude <= 0.01f;
        }
        
        // This runs only when look-at is off, so the two never both set rotation. It runs before
        // the new position is written, so it reads last frame's position.
        if (ModuleOwner.FollowWaypointRotation && !ModuleOwner.LookAtWaypoints)
        {
            ModuleOwner.AnimateTransform.rotation = UpdateRotation();
        }

        ModuleOwner.AnimateTransform.position = newPosition;
        
        return reachedCurrentWaypoint;
    }

    /// <summary>
    /// Blends from the rotation captured at the segment start to the target's rotation. The factor
    /// is what VectorExt.InverseLerp returns for the current position between the two segment end
    /// points, eased like movement.
    /// </summary>
    private Quaternion UpdateRotation()
    {
        var targetPointRotation = ModuleOwner.Waypoints[toWaypointIndex].rotation;
        
        var globalT = VectorExt.InverseLerp(
            moveFromPoint, 
            ModuleOwner.Waypoints[toWaypointIndex].position, 
            ModuleOwner.AnimateTransform.position
            );
        
        var durationT = smoothMode == AnimationSmoothMode.Basic ? smoothCurve.Evaluate(globalT) : globalT;
        
        return Quaternion.Lerp(startPointRotation, targetPointRotation, durationT);
    }

    private void IncreaseTime(float deltaTime)
    {
        // Stays 0 in Speed mode, leaving waypointT untouched. Example: TimeForFull, duration 4, 5
        // waypoints gives 0.8 s per segment, so a 0.02 s frame adds 0.025.
        var segmentDuration = 0f;

        switch (durationMode)
        {
            case AnimationDurationMode.TimeForFull:
                segmentDuration = duration / ModuleOwner.Waypoints.Count;
                break;
            case AnimationDurationMode.TimeForSegment:
                segmentDuration = duration;
                break;
        }

        if (segmentDuration > 0)
            waypointT += deltaTime / segmentDuration;
    }

    private void SetNextWaypoint(bool justStarted = false)
    {
        completedWaypoints++;

        waypointT = 0;
        hasMovementFromWaypointStarted = false;

        // toWaypointIndex still names the point just reached, so with resetPositionOnPlay the next
        // segment starts exactly on it.
        moveFromPoint = resetPositionOnPlay
            ? ModuleOwner.Waypoints[toWaypointIndex].position
            : ModuleOwner.AnimateTransform.position;

        startPointRotation = resetPositionOnPlay
            ? ModuleOwner.Waypoints[toWaypointIndex].rotation
            : ModuleOwner.AnimateTransform.rotation;

        if (!justStarted)
        {
            ModuleOwner.CallbackModule.OnWaypointReached.Invoke();
        }
        
        // With a special first point, loops restart from index 1.
        int startIndex = ModuleOwner.FirstPointIsSpecial ? 1 : 0;
        int indexAfterTeleport = ModuleOwner.FirstPointIsSpecial ? 2 : 1;

        if (isGoingForward)
        {
            if (toWaypointIndex < (ModuleOwner.Waypoints.Count - 1))
            {
                toWaypointIndex++;
            }
            else
            {
                // Example with 4 points and no special first point: BackAndForth visits 1, 2, 3,
                // 2, 1, 0, 1. ClosePath goes from 3 to 0. Teleport jumps to 0 and heads for 1.
                // Disabled keeps the index and stops the owner.
                switch (loopMode)
                {
                    case AnimationLoopMode.Disabled:
                        ModuleOwner.Stop();
                        break;
                    case AnimationLoopMode.ClosePath:
                        toWaypointIndex = startIndex;
                        break;
                    case AnimationLoopMode.BackAndForth:
                        toWaypointIndex--;
                        isGoingForward = false;
                        break;
                    case AnimationLoopMode.Teleport:
                        toWaypointIndex = indexAfterTeleport;
                        TeleportToWaypoint(startIndex);
                        break;
                }
            }
        }
        else
        {
            // Going backward turns around at startIndex, so a special index 0 is not revisited.
            if (toWaypointIndex > startIndex)
            {
                toWaypointIndex--;
            }
            else
            {
                toWaypointIndex++;
                isGoingForward = true;
            }
        }

        remainingDelay = delayBeforeNextWaypoint.Evaluate(UnityEngine.Random.value, UnityEngine.Random.value);
    }

    private void ResetPlaybackState()
    {
        isGoingForward = true;
        toWaypointIndex = 0;
        waypointT = 0;
        completedWaypoints = -1;
        remainingDelay = 0;

        // Only the position snaps to the first waypoint; rotation is left as it is.
        if (resetPositionOnPlay)
            ModuleOwner.AnimateTransform.position = ModuleOwner.Waypoints[0].position;
    }

    private void TeleportToWaypoint(int index)
    {
        var waypoint = ModuleOwner.Waypoints[index];
        
        // Resets the segment origin and start rotation too, so the next segment starts from the
        // teleported point.
        ModuleOwner.AnimateTransform.position = moveFromPoint = waypoint.position;
        ModuleOwner.AnimateTransform.rotation = startPointRotation = waypoint.rotation;
    }
    /// <summary>
    /// Two keys with zero tangents give an ease-in-ease-out curve from (0,0) to (1,height).
    /// </summary>
    private static AnimationCurve CreateSmoothCurve(float height = 1f)
    {
        AnimationCurve smoothCurve = new AnimationCurve();
        
        smoothCurve.AddKey(new Keyframe(0, 0, 0, 0));
        smoothCurve.AddKey(new Keyframe(1, height, 0, 0));

        return smoothCurve;
    }
}
