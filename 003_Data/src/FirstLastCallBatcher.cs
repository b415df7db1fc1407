/*
 * Throttles an action. The first BatchExecute in a window runs at once, and later calls within
 * batchTime only keep the newest action. OnUpdate, which the owner calls every frame, runs that
 * kept action once the window ends.
 */
using System;
using UnityEngine;

public class FirstLastCallBatcher
{
    private readonly float batchTime;
    
    private bool isActionPending;
    private Action pendingAction;
    private float pendingActionTime;

    public FirstLastCallBatcher(float batchTime = .1f)
    {
        this.batchTime = batchTime;
    }

    public void BatchExecute(Action action)
    {
        // pendingActionTime starts at 0, so the first call always runs. With batchTime 0.1 and
        // calls at 0, 0.03 and 0.06 s, the first runs immediately and the 0.06 one runs at the
        // first OnUpdate at 0.1 s or later.
        if (Time.time >= pendingActionTime)
        {
            pendingActionTime = Time.time + batchTime;
            
            isActionPending = false;
            action();
        }
        else
        {
            isActionPending = true;
            pendingAction = action;
        }
    }

    public void OnUpdate()
    {
        if (isActionPending && Time.time >= pendingActionTime)
        {
            isActionPending = false;
            pendingAction();
            
            pendingAction = null;
        }
    }
}
