/*
 * Runs actions at points in an Animator's playback. Clip and state events each run as a coroutine
 * on this component. Each coroutine waits for the named clip or state on a layer, then fires once
 * when its normalized time reaches a threshold or, if asked, when it is left. Custom events are
 * named lists of actions run by name, with an optional check that the layer is not mid-transition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Animator))]
public class AnimatorEventHandler : MonoBehaviour
{
    [SerializeField] private Animator animator = default;

    /// <summary>
    /// Actions run in the order added; adding one twice runs it twice.
    /// </summary>
    private Dictionary<string, List<Action>> customEvents = new Dictionary<string, List<Action>>();

    public void AddClipEvent(string clipName, Action action, float normalizedTime, int layer = 0, bool executeOnClipChange = false)
    {
        if(action == null)
            return;
        
        StartCoroutine(ClipEvent(clipName, action, normalizedTime, layer, executeOnClipChange));
    }
     
    public void AddStateEvent(string stateName, Action action, float normalizedTime = 1f, int layer = 0, bool executeOnStateChange = false)
    {
        if(action == null)
            return;
        
        StartCoroutine(StateEvent(stateName, action, normalizedTime, layer, executeOnStateChange));
    }
      
    public void AddCustomEvent(string eventName, Action action)
    {
        if (customEvents.ContainsKey(eventName))
            customEvents[eventName].Add(action);
        else
            customEvents.Add(eventName, new List<Action> { action });
    }

    public void CallCustomEventNoTransition(string eventName)
    {
        int layer = 0;
        // A layer may follow a semicolon: "Hit;1" checks layer 1 and calls "Hit". A missing or
        // unparsable layer means layer 0.
        var split = eventName.Split(';');
        
        if(split.Length > 1)
            Int32.TryParse(split[1], out layer);

        if(animator.IsInTransition(layer))
            return;
        
        CallCustomEvent(split[0]);
    }

    public void CallCustomEvent(string eventName)
    {
        if (customEvents.ContainsKey(eventName))
        {
            foreach (var action in customEvents[eventName])
            {
                action();
            }
        }
    }

    public void RemoveCustomEvent(string eventName)
    {
        customEvents.Remove(eventName);
    }

    public void ResetEvents()
    {
        // Stopping every coroutine here also drops pending clip and state events.
        StopAllCoroutines();
        customEvents = new Dictionary<string, List<Action>>();
    }

    private IEnumerator ClipEvent(string clipName, Action action, float normalizedTime, int layer, bool executeOnClipChange)
    {
        // Waits for the named clip to be current; the loop then polls once per frame and fires
        // only while the animator exists.
        if (animator.GetCurrentAnimatorClipInfo(layer).Length == 0 || animator.GetCurrentAnimatorClipInfo(layer)[0].clip.name != clipName)
            yield return new WaitUntil(() => animator.GetCurrentAnimatorClipInfo(layer).Length != 0 && animator.GetCurrentAnimatorClipInfo(layer)[0].clip.name == clipName);
        
        while (animator)
        {
            bool hasClipInfo = animator.GetCurrentAnimatorClipInfo(layer).Length > 0;
            bool clipChanged = hasClipInfo && animator.GetCurrentAnimatorClipInfo(layer)[0].clip.name != clipName;

            // Without executeOnClipChange, leaving the clip keeps the coroutine waiting, so it can
            // still fire if the clip returns.
            if ((executeOnClipChange && hasClipInfo && clipChanged))
                break;

            if (hasClipInfo && !clipChanged &&
                animator.GetCurrentAnimatorStateInfo(layer).normalizedTime >= normalizedTime)
                break;
            
            yield return null;
        }

        if (!animator)
            yield break;
        
        action();
    }

    private IEnumerator StateEvent(string stateName, Action action, float normalizedTime, int layer, bool executeOnStateChange)
    {
        if (animator.GetCurrentAnimatorStateInfo(layer).IsName(stateName) == false)
            yield return new WaitUntil(() => animator.GetCurrentAnimatorStateInfo(layer).IsName(stateName));

        while (animator)
        {
            bool isInState = animator.GetCurrentAnimatorStateInfo(layer).IsName(stateName);

            // Unlike ClipEvent, leaving the state without executeOnStateChange ends the coroutine
            // without running the action.
            if (!isInState && executeOnStateChange)
                break;

            if (!isInState)
                yield break;

            // On looping states normalized time passes 1, so the default of 1 fires at the end of
            // the first pass.
            if (isInState && animator.GetCurrentAnimatorStateInfo(layer).normalizedTime >= normalizedTime)
                break;

            yield return null;
        }

        if (!animator)
            yield break;
        
        action();
    }
    
    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor, filling in the
    /// required Animator.
    /// </summary>
    private void Reset()
    {
        animator = GetComponent<Animator>();
    }
}
