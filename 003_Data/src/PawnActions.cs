/*
 * Tracks a single action state per pawn (Idle, UsingTool or Stunned) together with an availability
 * flag and the list of interactables the pawn is currently inside. ExecuteAction switches the
 * state, sets the animator's ActionType and speed, and can schedule an automatic finish.
 * FinishCurrentAction runs a named process that marks the action available and returns to Idle
 * after the next fixed update. Reset clears interactions and returns to Idle; it runs on
 * initialization, skin change, death and despawn, while enabling does the same clearing and idling
 * directly.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pawns.Behaviours;
using Rennotra.ProcessManagement;
using UnityEngine;

[System.Serializable]
public class PawnActions : PawnComponent
{
    public enum State
    {
        Idle,
        UsingTool,
        Stunned
    }
    
    #region SERIALIZED

    [SerializeField] protected State state;

    #endregion
    
    public bool ActionAvailable => actionAvailable;
    public State CurrentState { get => state; private set => state = value; }
    /// <summary>
    /// True whenever the state is Idle; Delayed also sets it early, before the Idle switch.
    /// </summary>
    protected bool actionAvailable;
    protected float actionAvailableTime;
    protected List<Interfaces.IInteractable> interactions = new();

    public List<Interfaces.IInteractable> Interactions => interactions;
    
    private readonly ProcessHandle _finishCurrentActionProcess = new("PawnActions/FinishCurrentAction");

    public override void OnDisable()
    {
        if (ProcessManager == null)
            return;

        // Killing the named process keeps a pending finish from running after the component is
        // disabled.
        ProcessManager.Kill(_finishCurrentActionProcess);
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // Before Initialize there is no pawn to clear interactions against.
        if (!Pawn)
            return;

        ClearInteractions();

        ExecuteAction(State.Idle);

        if (Pawn.SkinSet)
            Pawn.Skin.Animator.SetInteger(AnimHash.ActionType, 0);
    }

    public override void Initialize(Pawn pawn)
    {
        base.Initialize(pawn);
        
        Reset();
        // Subscribed so that a newly set skin starts with no interactions and an idle state.
        Pawn.OnSkinChange += Reset;
    }

    public override void OnDeath()
    {
        Reset();
    }

    public override void OnDespawn()
    {
        Reset();
    }

    void Reset()
    {
        ClearInteractions();
        actionAvailable = true;
        ExecuteAction(State.Idle);
    }

    public virtual void Interact(Interfaces.IInteractable interactable)
    {
        // A repeated call for a known interactable becomes a stay notification rather than a
        // second enter.
        if (Interactions.Contains(interactable))
        {
            interactable.OnInteractionStay(Pawn);
            return;
        }

        Interactions.Add(interactable);
        interactable.OnInteractionEnter(Pawn);
    }
    
    public virtual void FinishCurrentAction()
    {
        if (ProcessManager == null)
            return;

        ProcessManager.Run(_finishCurrentActionProcess, Delayed());
    }

    IEnumerator Delayed()
    {
        actionAvailable = true;
        
        if (Pawn is Player player)
        {
            player.Actions.ComboAction = false;
            player.Actions.AcceptingCombo = false;
            player.Skin.Animator.ResetTrigger(AnimHash.ContinuousAction);
        }

        // Availability and the player's combo flags change immediately, while the switch to Idle
        // waits one fixed update.
        yield return new WaitForFixedUpdate();

        ExecuteAction(State.Idle);
    }

    public virtual void ExecuteAction(State newState, float actionCooldown = 0f, int animationId = 0, float autoFinishAfter = 0f)
    {
        // A call is refused only while an action is unavailable and not idle. During UsingTool,
        // further calls are ignored until the finish sets actionAvailable back to true.
        if (!actionAvailable && state != State.Idle)
            return;

        state = newState;
        actionAvailable = state == State.Idle;

        SetActionCooldown(actionCooldown);
        
        if(Pawn.SkinSet)
            Pawn.Skin.Animator.SetInteger(AnimHash.ActionType, animationId);

        // Tool use runs at the attribute-driven speed, and any other state resets the speed to
        // normal when the inventory holds a tool.
        if (newState == State.UsingTool)
            Pawn.Skin.Animator.speed = Pawn.Attributes.GetAnimationSpeed();
        
        if (newState != State.UsingTool && Pawn.Inventory != null && Pawn.Inventory.Tool != null)
            Pawn.Skin.Animator.speed = 1f;

        if (autoFinishAfter <= 0f)
            return;

        StartCoroutine(AutoFinish());
        return;
        
        IEnumerator AutoFinish()
        {
            yield return new WaitForSeconds(autoFinishAfter);

            // The finish is skipped if another action replaced this state in the meantime or the
            // pawn died.
            if (state == newState && Pawn.State.Alive)
                FinishCurrentAction();
        }
        
    }

    public void ClearInteractions()
    {
        for (int i = interactions.Count - 1; i >= 0; i--)
        {
            // Null entries get no exit call but are still removed by Clear.
            if (interactions[i] != null)
                interactions[i].OnInteractionExit(Pawn);
        }

        interactions.Clear();
    }

    public void ClearInteractions(System.Type exceptionInteraction)
    {
        ClearInteractions(new[] { exceptionInteraction });
    }
    
    public void ClearInteractions(IEnumerable<System.Type> exceptionInteractions)
    {
        // The snapshot taken by ToList allows removing items during the loop. Type matching is
        // exact, so subclasses of an excepted type are still cleared, and null entries stay in the
        // list.
        foreach (var interactable in interactions
                     .Where(interactable => interactable != null && !exceptionInteractions.Contains(interactable.GetType()))
                     .ToList())
        {
            interactable.OnInteractionExit(Pawn);
            interactions.Remove(interactable);
        }
    }

    public void SetActionCooldown(float cooldown)
    {
        if (cooldown <= 0f)
            return;
        
        // Max means a shorter cooldown never shortens a pending one: at time 10 with 13 stored, a
        // cooldown of 2 gives 12 and the stored value stays 13.
        actionAvailableTime = Mathf.Max(actionAvailableTime, Time.time + cooldown);
    }
}
