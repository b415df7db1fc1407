/*
 * Runs CustomTransition coroutines on a MonoBehaviour; the ref overload stops the coroutines it
 * tracked earlier before starting a new one, so each tracked array holds at most one running
 * transition.
 */
using UnityEngine;

public static class CustomAnimator
{
    public static void Play(MonoBehaviour behaviour, CustomTransition transition, bool unscaledTime = false)
    {
        // Unity cannot start a coroutine on an inactive object, so the call is skipped instead.
        if (behaviour.gameObject.activeInHierarchy == false)
            return;
        
        behaviour.StartCoroutine(transition.GetTransition(unscaledTime));
    }

    public static void Play(MonoBehaviour behaviour, CustomTransition transition, ref Coroutine[] coroutines, bool unscaledTime = false)
    {
        if (behaviour.gameObject.activeInHierarchy == false)
            return;
        
        Stop(behaviour, ref coroutines);
        coroutines = new[] { behaviour.StartCoroutine(transition.GetTransition(unscaledTime)) };
    }

    public static void Stop(MonoBehaviour behaviour, ref Coroutine[] coroutines)
    {
        if (coroutines == null)
            return;
        
        foreach (var coroutine in coroutines)
        {
            if (coroutine is not null)
                behaviour.StopCoroutine(coroutine);
        }

        // Clearing the array makes a second Stop call return early.
        coroutines = null;
    }
}
