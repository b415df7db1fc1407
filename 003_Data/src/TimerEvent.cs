/*
 * Runs a delay that fires a UnityEvent when it ends, either once or repeating, and can also fire
 * the event right away on Awake. The delay runs as a coroutine started on LevelManager.I rather
 * than on this component, so it keeps running while this object is inactive. timerCoroutine is the
 * single handle for the current wait: it is non-null only while a wait is pending.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class TimerEvent : MonoBehaviour
{
    [SerializeField]
    private float duration;

    [SerializeField]
    private bool looping;

    [SerializeField]
    private bool playOnAwake;

    [SerializeField]
    private bool eventOnAwake;

    [SerializeField]
    private UnityEvent timerEvent;

    private Coroutine timerCoroutine;

    private void Awake()
    {
        if (playOnAwake)
        {
            // Started before the event check, so with both flags set the event fires at once and
            // again after the first wait.
            timerCoroutine = LevelManager.I.StartCoroutine(RunTimer());
        }

        if (eventOnAwake)
        {
            timerEvent.Invoke();
        }
    }

    public void StartTimer()
    {
        if (timerCoroutine != null)
        {
            return;
        }

        // Repeated calls while a wait is pending do nothing, so there is at most one live timer
        // per component.
        timerCoroutine = LevelManager.I.StartCoroutine(RunTimer());
    }

    public void StopTimer()
    {
        CoroutineExt.Stop(ref timerCoroutine, LevelManager.I);
    }

    private void OnDestroy()
    {
        // LevelManager.I can already be gone during teardown, and StopTimer needs it to stop the
        // coroutine.
        if (timerCoroutine != null && LevelManager.I != null)
        {
            StopTimer();
        }
    }

    private IEnumerator RunTimer()
    {
        yield return new WaitForSeconds(duration);
        // The handle is captured so that a listener calling StopTimer or StartTimer from inside
        // the event can be detected afterwards.
        Coroutine current = timerCoroutine;
        timerEvent.Invoke();

        // The handle changed during the event, so another call now owns the timer and this run
        // must not restart or clear it.
        if (timerCoroutine != current)
        {
            yield break;
        }

        if (looping)
        {
            // Each loop starts a fresh coroutine and stores its handle, so StopTimer always stops
            // the current wait.
            timerCoroutine = LevelManager.I.StartCoroutine(RunTimer());
        }
        else
        {
            timerCoroutine = null;
        }
    }
}
