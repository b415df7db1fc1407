/*
 * Scales a transform from its current local scale toward targetScale along scaleCurve in a
 * coroutine, started on enable or by StartAnimation. StartAnimation can first restore the scale
 * captured in Awake. It then fires the first-animation event and hands off to Animate, which fires
 * the playback-started event, cancels any running pass and starts a new one. When a pass ends,
 * only the first pass fires the target-reached event. With loop set, Animate runs again back
 * toward that pass's start scale, so playback swings between the two scales until StopAnimation
 * cancels it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class AnimatedScaling : MonoBehaviour {
    [SerializeField]
    private AnimationCurve scaleCurve = Curves.linear;

    [Space]
    [SerializeField]
    private Transform transformToAnimate;

    [SerializeField]
    private AnimationStartMode startMode;

    [Space]
    [SerializeField]
    private float duration;

    [SerializeField]
    private AnimationDurationMode durationMode;

    [SerializeField]
    private bool loop;

    [SerializeField]
    private bool resetOnPlay;

    [SerializeField]
    private bool unscaledTime;

    [SerializeField]
    private Vector3 targetScale;

    [Header("Use this also for Sound or Spawners")]
    [SerializeField]
    private UnityEvent onPlaybackStarted;

    [Tooltip("After a 'Delay before start'")]
    [SerializeField]
    private UnityEvent onFirstAnimationStarted;

    [SerializeField]
    private UnityEvent onTargetReached;

    [SerializeField]
    private UnityEvent onPlaybackEnded;

    private Vector3 startScale;
    private float passedTime;
    private Coroutine coroutine;

    public UnityEvent OnPlaybackStarted
    {
        get { return onPlaybackStarted; }
    }

    public UnityEvent OnFirstRotationStarted
    {
        get { return onFirstAnimationStarted; }
    }

    public UnityEvent OnTargetReached
    {
        get { return onTargetReached; }
    }

    public UnityEvent OnPlaybackEnded
    {
        get { return onPlaybackEnded; }
    }

    private void Awake()
    {
        // With no transform assigned, the component scales its own object.
        if(transformToAnimate == null) {
            transformToAnimate = transform;
        }

        // Captured once here; resetOnPlay and StopAnimation(true) restore this value, and later
        // scale changes never update it.
        startScale = transformToAnimate.localScale;
    }

    private void OnEnable()
    {
        // Runs on every enable, so an object that is disabled and enabled again restarts its animation.
        if(startMode == AnimationStartMode.OnEnable) {
            StartAnimation();
        }
    }

    public void StartAnimation()
    {
        if(resetOnPlay) {
            transformToAnimate.localScale = startScale;
        }

        onFirstAnimationStarted.Invoke();
        Animate(targetScale, true);
    }

    public void StopAnimation(bool resetScale = false)
    {
        if(coroutine != null) {
            StopCoroutine(coroutine);
        }

        if(resetScale) {
            transformToAnimate.localScale = startScale;
        }

        onPlaybackEnded.Invoke();
    }

    private void Animate(Vector3 target, bool firstLoop = false)
    {
        onPlaybackStarted.Invoke();

        // Only one pass runs at a time; a restart cancels the current pass where it is, and the
        // new pass begins from that partial scale.
        if(coroutine != null) {
            StopCoroutine(coroutine);
        }

        coroutine = StartCoroutine(Animation(target, firstLoop));
    }

    private IEnumerator Animation(Vector3 target, bool firstLoop = false)
    {
        float t = 0;
        Vector3 start     = transformToAnimate.localScale;
        passedTime        = 0;

        while(t < 1) {
            switch(durationMode) {
                case AnimationDurationMode.TimeToTarget:
                    passedTime += unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                    // Duration is in seconds here: with duration 2, t is 0.5 after one second.
                    t = passedTime / duration;
                    break;
                case AnimationDurationMode.Speed:
                    // Duration acts as a rate here: with duration 0.5, t gains 0.5 per second and
                    // the pass takes two seconds.
                    t += (unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * duration;
                    break;
            }

            transformToAnimate.localScale = Vector3.Lerp(start, target, scaleCurve.Evaluate(t));
            yield return null;
        }

        // firstLoop is true only for the pass launched by StartAnimation, so looping passes do not
        // fire this event again.
        if(firstLoop) {
            onTargetReached.Invoke();
        }

        if(loop){
            Animate(start);
        }else{
            // Cleared so StopAnimation skips StopCoroutine once the pass has finished.
            coroutine = null;
        }
        
    }

    private enum AnimationDurationMode
    {
        TimeToTarget,
        Speed
    }

    private enum AnimationStartMode
    {
        OnEnable,
        Manual
    }
}
