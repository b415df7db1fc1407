/*
 * Drives a value over time for subclasses. GetTransition picks one of four routines, depending on
 * whether the transition is curve based and whether scaled or unscaled time is wanted, and the
 * caller runs the returned enumerator, typically as a Unity coroutine. Normalized routines advance
 * t from 0 toward 1 and call the abstract Update each frame. Curve-based routines advance t in
 * seconds toward _duration and call UpdateCurveBased. Type chooses a one-shot, repeating or
 * back-and-forth run, and only a Linear run ends and invokes the optional callback.
 */
using System.Collections;
using UnityEngine;

public abstract class CustomTransition
{
    public enum Axis
    {
        All,
        X,
        Y,
        Z,
    }

    public enum Type
    {
        Linear,
        Looping,
        PingPong
    }

    protected float _duration;
    /// <summary>
    /// When true, GetTransition picks routines that pass elapsed seconds to UpdateCurveBased
    /// instead of a 0 to 1 fraction to Update.
    /// </summary>
    protected bool _curveBased;
    protected AnimationCurve _curve;
    protected Type _type;
    protected System.Action _callback;

    #region Constructors

    public CustomTransition(float duration, AnimationCurve curve, System.Action callback = null, Type type = Type.Linear)
    {
        _duration = duration;
        _curve = curve;
        _type = type;
        _callback = callback;
    }

    #endregion

    /// <summary>
    /// Each call builds a new, unstarted enumerator. unscaledTime selects routines driven by
    /// Time.unscaledDeltaTime, which keep advancing while Time.timeScale is 0.
    /// </summary>
    public IEnumerator GetTransition(bool unscaledTime = false)
    {
        if(_curveBased)
        {
            if (!unscaledTime)
                return TransitionCurveBased();
            else
                return TranistionCurveBasedUnscaled();
        }
        else
        {
            if (!unscaledTime)
                return Transition();
            else
                return TransitionUnscaled();
        }           
    }

    private IEnumerator Transition()
    {
        float t = 0;

        switch (_type)
        {
            case Type.Linear:
                while (t < 1)
                {
                    // On the last frame t can pass 1: 0.9 plus a step of 0.2 gives 1.1, and Update
                    // receives that value before the loop ends.
                    t += Time.deltaTime / _duration;

                    Update(t);

                    yield return null;
                }
                break;

            case Type.Looping:
                while (true)
                {
                    // Once t reaches 1, the next frame resets it to 0 and Update sees 0. With
                    // _duration 2 and 0.5-second frames, t runs 0.25, 0.5, 0.75, 1, 0, 0.25.
                    t = (t < 1) ? t += Time.deltaTime / _duration : t = 0;

                    Update(t);

                    yield return null;
                }

            case Type.PingPong:
                bool returning = false;
                // Each direction gets half the duration, so one up-and-down cycle takes _duration.
                var halfDuration = _duration * 0.5f;

                while (true)
                {
                    if (!returning && t < 1)
                        t += Time.deltaTime / halfDuration;
                    else
                    {
                        t -= Time.deltaTime / halfDuration;
                        // returning turns true on the first frame t is at or above 1 and stays
                        // true until t drops to 0 or below, so Update can briefly see a negative
                        // value. With _duration 2 and 0.25-second frames, t climbs 0.25, 0.5,
                        // 0.75, 1, then falls 0.75, 0.5, 0.25, 0, then climbs again.
                        returning = t > 0;
                    }

                    Update(t);

                    yield return null;
                }

            default:
                yield break;
        }

        // Only a Linear run reaches this point, because the Looping and PingPong cases never leave
        // their loops and default exits through yield break.
        if (_callback != null)
            _callback();
    }

    /// <summary>
    /// Same flow as Transition but stepped by unscaledDeltaTime.
    /// </summary>
    private IEnumerator TransitionUnscaled()
    {
        float t = 0;

        switch (_type)
        {
            case Type.Linear:
                while (t < 1)
                {
                    t += Time.unscaledDeltaTime / _duration;

                    Update(t);

                    yield return null;
                }
                break;

            case Type.Looping:
                while (true)
                {
                    t = (t < 1) ? t += Time.unscaledDeltaTime / _duration : t = 0;

                    Update(t);

                    yield return null;
                }

            case Type.PingPong:
                bool returning = false;
                var halfDuration = _duration * 0.5f;

                while (true)
                {
                    if (!returning && t < 1)
                        t += Time.unscaledDeltaTime / halfDuration;
                    else
                    {
                        t -= Time.unscaledDeltaTime / halfDuration;
                        returning = t > 0;
                    }

                    Update(t);

                    yield return null;
                }

            default:
                yield break;
        }

        if (_callback != null)
            _callback();
    }

    /// <summary>
    /// t counts elapsed seconds up to _duration rather than a fraction. A Linear run with _duration
    /// 3 passes about 0 to 3 seconds to UpdateCurveBased.
    /// </summary>
    private IEnumerator TransitionCurveBased()
    {
        float t = 0;

        switch (_type)
        {
            case Type.Linear:
                while (t < _duration)
                {
                    t += Time.deltaTime;

                    UpdateCurveBased(t);

                    yield return null;
                }
                break;

            case Type.Looping:
                while (true)
                {
                    t = (t < _duration) ? t += Time.deltaTime : t = 0;

                    UpdateCurveBased(t);

                    yield return null;
                }

            case Type.PingPong:
                bool returning = false;
                var halfDuration = _duration * 0.5f;

                while (true)
                {
                    // PingPong here climbs to halfDuration seconds and returns to 0, so t peaks
                    // near _duration / 2, not near _duration.
                    if (!returning && t < halfDuration)
                        t += Time.deltaTime;
                    else
                    {
                        t -= Time.deltaTime;
                        returning = t > 0;
                    }

                    UpdateCurveBased(t);

                    yield return null;
                }

            default:
                yield break;
        }

        if (_callback != null)
            _callback();
    }

    /// <summary>
    /// Unscaled-time counterpart of TransitionCurveBased, with the same t ranges per Type.
    /// </summary>
    private IEnumerator TranistionCurveBasedUnscaled()
    {
        float t = 0;

        switch (_type)
        {
            case Type.Linear:
                while (t < _duration)
                {
                    t += Time.unscaledDeltaTime;

                    UpdateCurveBased(t);

                    yield return null;
                }
                break;

            case Type.Looping:
                while (true)
                {
                    t = (t < _duration) ? t += Time.unscaledDeltaTime : t = 0;

                    UpdateCurveBased(t);

                    yield return null;
                }

            case Type.PingPong:
                bool returning = false;
                var halfDuration = _duration * 0.5f;

                while (true)
                {
                    if (!returning && t < halfDuration)
                        t += Time.unscaledDeltaTime;
                    else
                    {
                        t -= Time.unscaledDeltaTime;
                        returning = t > 0;
                    }

                    UpdateCurveBased(t);

                    yield return null;
                }

            default:
                yield break;
        }

        if (_callback != null)
            _callback();
    }

    /// <summary>
    /// Gets the normalized progress every frame. The value can slightly overshoot 1, or go below 0
    /// at a PingPong turning point.
    /// </summary>
    protected abstract void Update(float time);

    /// <summary>
    /// Empty by default, so curve-based routines change nothing unless a subclass overrides this.
    /// </summary>
    protected virtual void UpdateCurveBased(float time)
    {

    }
}
