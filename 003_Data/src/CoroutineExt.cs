using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Helpers for coroutines that are tracked in a field, and for delayed calls.
/// </summary>
public static class CoroutineExt
{
    /// <summary>
    /// Stops the coroutine held in the field, if any, then starts routine on owner and keeps it in
    /// the field, so at most one runs per field.
    /// </summary>
    public static void Start(ref Coroutine coroutine, MonoBehaviour owner, IEnumerator routine)
    {
        Stop(ref coroutine, owner);
        coroutine = owner.StartCoroutine(routine);
    }

    /// <summary>
    /// Stops the coroutine held in the field on the owner that started it, and clears the field.
    /// Safe when the field is empty, the coroutine has finished or the owner is gone.
    /// </summary>
    public static void Stop(ref Coroutine coroutine, MonoBehaviour owner)
    {
        if (coroutine != null && owner)
        {
            owner.StopCoroutine(coroutine);
        }

        coroutine = null;
    }

    /// <summary>
    /// Runs the action after delay seconds, on a coroutine of owner: it is dropped if owner is
    /// disabled or destroyed first. Game time is used, so pausing the game also pauses the wait,
    /// unless unscaledTime is set.
    /// </summary>
    public static Coroutine StartDelayed(this MonoBehaviour owner, Action action, float delay, bool unscaledTime = false)
    {
        return owner.StartCoroutine(Delayed(action, delay, unscaledTime));
    }

    /// <summary>
    /// A routine that waits for one frame and ends.
    /// </summary>
    public static IEnumerator WaitForNextFrame()
    {
        yield return null;
    }

    private static IEnumerator Delayed(Action action, float delay, bool unscaledTime)
    {
        if (unscaledTime)
        {
            yield return new WaitForSecondsRealtime(delay);
        }
        else
        {
            yield return new WaitForSeconds(delay);
        }

        action?.Invoke();
    }
}
