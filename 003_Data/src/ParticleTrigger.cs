/*
 * Reacts to particle collisions: a hit may fire onEnter and, for a compatible pawn type, either
 * kills the pawn or applies the configured effect records. OnParticleCollision drops
 * billboard-layer objects and, under mustBeAlive, dead pawns, then calls OnEnter and Damage.
 * OnEnter repeats the type, alive and pawnsOnly checks and runs Enter at once or after a delay
 * coroutine. Enter clears _entered, so that flag blocks repeats only while a delay is pending,
 * while _hadEntered supports enterOnlyOnce.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

using Data.Repositories.EffectRepository.Effects.Records;

public class ParticleTrigger : MonoBehaviour, IMultipleConditionEventObject
{
    [Header("Pawns")]
    [SerializeField] private PawnType compatiblePawns = PawnType.Player;
    [SerializeField] private bool pawnsOnly = true;

    [Space]
    [SerializeField] private bool enterOnlyOnce;
    [SerializeField] private bool mustBeAlive;
    [Space]
    [SerializeField] private Optional<float> onEnterDelay = new Optional<float>(0.5f, false);

    [Header("Sound")]
    [SerializeField] private TriggerSoundType soundType;

    [SerializeField] private TriggerSoundHolder soundHolder;

    /// <summary>
    /// Applied to a compatible pawn on every hit unless instaKill is set.
    /// </summary>
    [SerializeField] private List<EffectRecord> damageEffects = new List<EffectRecord>();

    [Space]
    [Header("Inflicting Damage")]
    [SerializeField] private bool instaKill;

    [Header("Events")]
    [SerializeField] private UnityEvent onEnter;

    private bool _entered;
    private bool _hadEntered;

    private bool ShowAddSoundButton() => !soundHolder && soundType == TriggerSoundType.Custom;

    /// <summary>
    /// Adds a holder marked for ParticleTrigger display only when the sound type is Custom and no
    /// holder is assigned.
    /// </summary>
    private void AddSoundHolder()
    {
        if (!ShowAddSoundButton())
            return;

        soundHolder = gameObject.AddComponent<TriggerSoundHolder>();
        soundHolder.displaySelect = SoundHolderViewType.ParticleTrigger;
    }

    private PawnType CompatiblePawns => compatiblePawns;

    //-------------------------------------------------------------------------
    // Unity Events
    //-------------------------------------------------------------------------

    private void Awake()
    {
        // Same persistent-listener registration as GenericTrigger, limited to onEnter.
        RegisterMultipleConditionEventObject();
    }

    private void OnParticleCollision(GameObject other)
    {
        // Check if should be triggered
        if (GameObjectExt.LayerMaskContainsLayer(AssetManager.I.Assets.Layers.billboard, other.gameObject.layer))
            return;
        
        var pawn = other.GetComponentInParent<Pawn>();
        if (pawn)
        {
            if (mustBeAlive && !pawn.State.Alive)
                return;

            OnEnter(pawn);
            // Damage runs on every hit, even when OnEnter returned early for a repeat or once-only
            // enter.
            Damage(pawn);
        }
        else if (!pawnsOnly)
        {
            // Non-pawn hits can only fire the event and are never damaged.
            OnEnter();
        }
    }

    //-------------------------------------------------------------------------
    // Main
    //-------------------------------------------------------------------------

    private void Damage(Pawn pawn)
    {
        // Same rule as OnEnter: None accepts any type, otherwise the pawn's type must be in the
        // mask.
        if (CompatiblePawns != PawnType.None && !CompatiblePawns.HasFlag(pawn.Data.Type))
            return;

        if (instaKill)
        {
            pawn.Kill();
            return;
        }
        
        // The effects are applied with no source set.
        var context = new Data.Repositories.EffectRepository.EffectApplicationContext()
        {
            source = null,
        };
        pawn.Effects.Add(damageEffects, context);
    }

    public void OnEnter(Pawn pawn = null)
    {
        // Check Pre-conditions
        if (_entered || (enterOnlyOnce && _hadEntered))
            return;

        if (pawn)
        {
            if (CompatiblePawns != PawnType.None && !CompatiblePawns.HasFlag(pawn.Data.Type))
                return;

            if (mustBeAlive && !pawn.State.Alive)
                return;
        }
        else
        {
            // OnEnter is public, so it repeats the pawnsOnly and compatibility checks for callers
            // other than the collision handler.
            if(pawnsOnly)
                return;
        }

        // Allow
        _entered = _hadEntered = true;

        // Enter onto activated
        if (onEnterDelay.Enabled)
            StartCoroutine(EnterWithDelay(pawn));
        else
            Enter(pawn);
    }

    private void Enter(Pawn pawn)
    {
        // Clearing _entered first lets the next hit enter again.
        _entered = false;
        try
        {
            onEnter.Invoke();
        }
        catch(Exception e)
        {
            Debug.LogError($"ParticleTrigger's OnEnter event is broken ({LevelManager.I.CurrentLevel.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
        }
    }

    public void RegisterMultipleConditionEventObject()
    {
        for (var i = 0; i < onEnter.GetPersistentEventCount(); i++)
        {
            if (onEnter.GetPersistentTarget(i) is MultipleConditionEvent event_)
                event_.AddTrackedEvent(new ConditionExecutedCheck(this));
        }
    }

    public List<MultipleConditionEvent> GetMultipleConditionEvents()
    {
        var events = new List<MultipleConditionEvent>();
        for (var i = 0; i < onEnter.GetPersistentEventCount(); i++)
        {
            if (onEnter.GetPersistentTarget(i) is MultipleConditionEvent event_)
                events.Add(event_);
        }

        return events;
    }

    //-------------------------------------------------------------------------
    // Utilities
    //-------------------------------------------------------------------------

    private IEnumerator EnterWithDelay(Pawn pawn)
    {
        // Wait
        if (onEnterDelay.Value > 0)
            yield return new WaitForSeconds(onEnterDelay.Value);

        // Enter
        Enter(pawn);
    }
}
