/*
 * Runs a pawn's combat: melee and ability attacks, damage taken, knockback, and the two-stage
 * ability flow of casting and then executing. CastAbility starts a casting coroutine under one
 * process handle. When the cast time ends, the ability is marked as casted and either runs at once
 * or waits for UseAbility, which runs it under a second handle. While casting, attribute
 * modifiers, effects and VFX are all registered under one casting key, so cancel, use and reset
 * can remove them together. Ability state is cleared on death, despawn, disable, return and skin
 * change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data.Repositories.AbilityRepository;
using Data.Repositories.AbilityRepository.Abilities;
using Data.Repositories.AbilityRepository.Abilities.Casting;
using Data.Repositories.AbilityRepository.Entities;
using Data.Repositories.EffectRepository;
using Data.Repositories.EffectRepository.Effects.Records;
using Rennotra.ProcessManagement;
using Managers.Effect;
using Pawns.Attributes;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class PawnCombat : PawnComponent
{
    /// <summary>
    /// Manual combat flag. The Active getter also reports true while an ability is casting or
    /// running, so assigning false only clears this flag.
    /// </summary>
    private bool _active;
    public float StartTime { get; private set; }
    public float EndTime { get; private set; }
    public bool Active
    {
        get => _active || AbilityInCasting || AbilityInProgress;
        set => _active = value;
    }
    public UnityEvent<Pawn> OnDamaged { get; private set; } = new UnityEvent<Pawn>();
    
    /// <summary>
    /// These cooldowns count down every update and may go below zero. Checks treat any value above
    /// zero as cooling down.
    /// </summary>
    public float AttackCooldown { get; set; }
    public float GatherCooldown { get; set; }
    public float AbilityCooldown { get; set; }
    public float InitialCastingAbilitiesCooldown { get; set; }

    /// <summary>
    /// Filled by repository callbacks during Initialize. HasAvailableAbility picks from this list.
    /// </summary>
    public List<IAbilityEntity> Abilities { get; } = new List<IAbilityEntity> { };
    public event Action<IAbilityEntity> OnActiveAbilityChanged;
    private readonly ProcessHandle _activeAbilityProcess = new ProcessHandle("PawnCombat/ActiveAbility");
    private readonly ProcessHandle _abilityCastingProcess = new ProcessHandle("PawnCombat/AbilityCasting");
    
    private const float MinCastingDuration = 0.5f; // anim event casting animation that we can cast right after this time passed
    /// <summary>
    /// Built by GetUniqueCastingKey when a cast starts. Later removal of the cast's attributes,
    /// effects and VFX uses this key.
    /// </summary>
    private string _castingKey;
    private IAbilityEntity _activeAbility;
    private AbilityEventManager _abilityEventManager;
    public bool AbilityInProgress => ProcessManager && ProcessManager.Running(_activeAbilityProcess);
    /// <summary>
    /// Counts as casting when either a casting ability is recorded or the casting coroutine is
    /// still running.
    /// </summary>
    public bool AbilityInCasting => CastingAbility != null || ProcessManager && ProcessManager.Running(_abilityCastingProcess);
    /// <summary>
    /// Set when the cast time has finished and the ability is ready. UseAbility and cancelling
    /// clear it.
    /// </summary>
    public IAbilityEntity CastedAbility { get; set; }
    public IAbilityEntity CastingAbility { get; private set; }

    /// <summary>
    /// Removes the two skin-change handlers that Setup adds.
    /// </summary>
    public override void OnReturn()
    {
        ResetAbilities();
        Pawn.OnSkinChange -= CancelCastingAbility;
        Pawn.OnSkinChange -= ResetAbilities;
    }

    public override void OnDisable()
    {
        ResetAbilities();
    }

    public override void Setup()
    {
        base.Setup();
        // A skin change cancels any cast and then resets all ability state, in the order they are
        // subscribed here.
        Pawn.OnSkinChange += CancelCastingAbility;
        Pawn.OnSkinChange += ResetAbilities;
    }

    public override void Initialize(Pawn pawn)
    {
        base.Initialize(pawn);
        StartTime = 0;
        EndTime = 0;
        // Cleared first so that reinitializing a pooled pawn never keeps the abilities of its
        // previous data.
        Abilities.Clear();

        // With no ability records the event manager is never created, so AddAbilityEvents and
        // RemoveAbilityEvents only log a warning for this pawn.
        if (!pawn.Data.Abilities.Any())
        {
            return;
        }
        
        _abilityEventManager = new AbilityEventManager(Pawn);
        InitialCastingAbilitiesCooldown = Pawn.Data.InitialAbilityCastingCooldown;

        pawn.Data.Abilities.ForEach(record =>
        {
            if (record == null)
            {
                Debug.LogWarning($"{pawn.name} one or many ability records are null.");
                return;
            }
            
            // Abilities are added inside the repository callback, with this pawn set as their
            // caster. Null records are skipped with a warning.
            AssetManager.I.Assets.AbilityRepository.Get(
                record.Id,
                (IAbilityEntity ability) =>
                {
                    ability.Caster = Pawn;
                    Abilities.Add(ability);
                });
        });
    }

    public override void OnUpdate(float deltaTime)
    {
        // Ends the combat window that ActivateCombat opened once its end time has passed.
        if (Active && Time.time > EndTime)
        {
            Active = false;
        }
        
        AttackCooldown -= deltaTime;
        GatherCooldown -= deltaTime;
        AbilityCooldown -= deltaTime;
        
        foreach (var ability in Abilities)
        {
            ability.Update(deltaTime);
        }
    }

    /// <summary>
    /// Only abilities implementing ICastAbilityEntity can be cast. Others are rejected with a
    /// warning, and no process starts for them.
    /// </summary>
    public void CastAbility(IAbilityEntity abilityEntity)
    {
        if (abilityEntity is not ICastAbilityEntity castAbilityEntity)
        {
            Debug.LogWarning($"Unable to cast ability. Forgot to implement {nameof(ICastAbilityEntity)}?");
            return;
        }
        
        ProcessManager
            .Run(
                _abilityCastingProcess,
                AbilityCastingProcess(castAbilityEntity));
    }
    
    /// <summary>
    /// Stops an active cast: kills the coroutine, then undoes the sound, attributes, effects, VFX
    /// and animator state tied to the casting key. If no casting ability is recorded, it returns
    /// after killing the coroutine.
    /// </summary>
    public void CancelCastingAbility()
    {
        if (!AbilityInCasting)
        {
            return;
        }

        if (ProcessManager.Running(_abilityCastingProcess))
        {
            ProcessManager.Kill(_abilityCastingProcess);
        }
        
        if (CastingAbility is not ICastAbilityEntity entity)
        {
            Debug.LogWarning("Cancel casting ability has no casting ability entity.");
            return;
        }
        
        SoundManager.I.AbilityCast.CancelAbilityCast(Pawn);
        
        Pawn.Attributes.RemoveAll(_castingKey);
        Pawn.Effects.Remove(entity.Casting.InstantEffects);
        
        EffectManager.Destroy(_castingKey);
        
        Pawn.Skin.Animator.SetInteger(AnimHash.AbilityCasting, 0);
        Pawn.Skin.Animator.SetTrigger(AnimHash.CancelAbilityCasting);

        CastingAbility = null;
        CastedAbility = null;
    }
    
    
    /// <summary>
    /// Coroutine behind CastAbility. It applies the cast's animation, modifiers, effects and VFX.
    /// It waits out the cast time and any transition on animator layer 1, then marks the ability as
    /// casted. It executes the ability only when the AutoExecute option is set.
    /// </summary>
    private IEnumerator AbilityCastingProcess(ICastAbilityEntity castAbilityEntity)
    {
        if (castAbilityEntity is not IAbilityEntity ability)
        {
            Debug.LogWarning("Unable to cast ability, castable ability entity is not an ability entity.");
            yield break;
        }
        
        SoundManager.I.AbilityCast.StartAbilityCast(Pawn);
        
        CastingAbility = ability;
        _castingKey = GetUniqueCastingKey();
        
        Pawn.Combat.ActivateCombat();
        
        // The modifier shortens or lengthens the cast, but never below MinCastingDuration. For
        // example, a base of 2 with a modifier of -1 gives 1 second. A modifier of -1.8 gives 0.2,
        // which is clamped to 0.5.
        var castingDuration = Mathf.Max(castAbilityEntity.Casting.Duration + ability.Modifiers.Casting.Duration, MinCastingDuration);
        // Animation speed scales so the base animation fits the adjusted duration. For a base of 2
        // over 1 second, the speed is 2. For a base of 2 over 0.5 seconds, it is 4. A base of 0
        // gives a speed of 0.
        var castingAnimationMultiplier = castAbilityEntity.Casting.Duration / castingDuration;
        Pawn.Skin.Animator.SetFloat(AnimHash.AbilityCastingAnimationMultiplier, castingAnimationMultiplier);
        Pawn.Skin.Animator.SetInteger(AnimHash.AbilityCasting, castAbilityEntity.Casting.AnimationId);
        
        // Both the ability's own modifiers and the extra casting modifiers go under the casting
        // key, so one RemoveAll call undoes them.
        Pawn.Attributes.Add(_castingKey, castAbilityEntity.Casting.InstantModifiers);
        Pawn.Attributes.Add(_castingKey, ability.Modifiers.Casting.InstantModifiers);

        EffectApplicationContext context = new()
        {
            source = Pawn
        };
        Pawn.Effects.Add(castAbilityEntity.Casting.InstantEffects, context);

        SpawnCastingVfx(castAbilityEntity, castingAnimationMultiplier);
        SpawnTooltipVfx(castAbilityEntity, castingAnimationMultiplier);

        yield return new WaitForSeconds(castingDuration);
        // Waits for the casting animation's transition to finish, so the ability is never marked
        // ready mid-blend.
        while (Pawn.Skin.Animator.IsInTransition(1))
        {
            yield return null;
        }

        CastedAbility = CastingAbility;
        SoundManager.I.AbilityCast.AbilityReady(Pawn);

        if (!castAbilityEntity.Casting.Options.HasFlag(AbilityCastingOptions.AutoExecute))
        {
            yield break;
        }
        
        UseAbility(ability);
    }

    /// <summary>
    /// Ignored while another ability is still executing. The cooldown starts only when the execute
    /// process finishes, through its completion callback.
    /// </summary>
    public void UseAbility(IAbilityEntity abilityEntity)
    {
        if (AbilityInProgress)
        {
            return;
        }

        // if pawn is casting ability, reset this ability casting and start this ability
        if (CastedAbility != null)
        {
            // Removes leftover casting animation, modifiers, effects and VFX of the finished cast
            // before execution starts.
            if (CastingAbility is ICastAbilityEntity castingAbilityEntity)
            {
                Pawn.Skin.Animator.SetInteger(AnimHash.AbilityCasting, 0);
                Pawn.Attributes.RemoveAll(_castingKey);
                Pawn.Effects.Remove(castingAbilityEntity.Casting.InstantEffects);
            
                EffectManager.Destroy(_castingKey);
            }
        }
        
        _activeAbility = abilityEntity;
        OnActiveAbilityChanged?.Invoke(_activeAbility);
        
        ProcessManager
            .Run(
                _activeAbilityProcess,
                abilityEntity.Execute(),
                () =>
                {
                    _activeAbility = null;
                    AbilityCooldown = Pawn.Data.AbilityCooldown;
                });
        
        // Cast state is cleared right after the execute process is started, without waiting for it
        // to finish.
        CastingAbility = null;
        CastedAbility = null;
    }
    
    /// <summary>
    /// Returns nothing while either the initial casting cooldown or the shared ability cooldown is
    /// still above zero. Otherwise it returns the highest-priority ability whose Available check
    /// passes. OrderByDescending is stable, so equal priorities keep list order.
    /// </summary>
    public bool HasAvailableAbility(out IAbilityEntity availableAbility)
    {
        if (InitialCastingAbilitiesCooldown > 0 || AbilityCooldown > 0)
        {
            availableAbility = null;
            return false;
        }
        
        availableAbility = Abilities
            .OrderByDescending(entity => entity.Priority)
            .FirstOrDefault(entity => entity.Available());
        
        return availableAbility != null;
    }
    
    public void AddAbilityEvents(List<AbilityRecordEvents> abilityRecordEvents)
    {
        if (!abilityRecordEvents.Any())
        {
            return;
        }

        if (_abilityEventManager == null)
        {
            Debug.LogWarning($"{Pawn.Data.name} doesn't have any abilities assigned, so Ability Event Manager is not initialized, but you are trying to add Ability Record Events");
            return;
        }
        
        _abilityEventManager.Add(abilityRecordEvents);
    }

    public void RemoveAbilityEvents(List<AbilityRecordEvents> abilityRecordEvents)
    {
        if (!abilityRecordEvents.Any())
        {
            return;
        }
        
        if (_abilityEventManager == null)
        {
            Debug.LogWarning($"{Pawn.Data.name} doesn't have any abilities assigned, so Ability Event Manager is not initialized, but you are trying to remove Ability Record Events");
            return;
        }
        
        _abilityEventManager.Remove(abilityRecordEvents);
    }

    /// <summary>
    /// Ability attacks add AbilityDamage on top of base Damage. Pawn targets that are missing, dead
    /// or Friend type are ignored. Resources keep the given attack type, and any other target is
    /// always hit as Melee.
    /// </summary>
    public void Attack(IAttackable target, AttackType attackType)
    {
        var damage = Pawn.Attributes.Damage.Value;
        if (attackType == AttackType.Ability)
        {
            damage += Pawn.Attributes.AbilityDamage.Value;
        }
        
        if (target is PawnSkin enemy)
        {
            var targetPawn = enemy.Pawn;
            if (!targetPawn || !targetPawn.State.Alive || targetPawn.Data.Type == PawnType.Friend)
            {
                return;
            }

            // Knockback runs before the gang check, so a member of the same gang is pushed but
            // takes no damage.
            HandleKnockback(targetPawn);

            if (targetPawn.Gang == Pawn.Gang)
            {
                return;
            }

            enemy.Damage(damage, attackType, Pawn);
            Pawn.Combat.ActivateCombat();
        }
        else if (target is Resource resource)
        {
            resource.Damage(damage, attackType, Pawn);
        }
        else
        {
            target.Damage(damage, AttackType.Melee, Pawn);
        }

        // fix animation camera freezing in idle state
        if (Pawn is Player player && !player.Actions.ManualActions)
        {
            player.Actions.ComboAction = true;
        }
    }
    
    /// <summary>
    /// Player pawns survive when god mode is enabled. Otherwise a kill is a float.MaxValue hit
    /// through the normal Damage path.
    /// </summary>
    public void Kill(AttackType attackType = AttackType.None, Pawn attacker = null)
    {
        if (Pawn is Player && DebugPanel.godModeEnabled)
        {
            return;
        }
        
        Damage(float.MaxValue, attackType, attacker);
    }

    /// <summary>
    /// Zero or negative damage and invincible pawns are ignored. Otherwise health drops by the
    /// rounded amount, and the hit may cancel a cast, reflect spiked-armor damage and stun the
    /// pawn. Every attack type except Permanent also shows a popup.
    /// </summary>
    public void Damage(float damage, AttackType attackType, Pawn attacker=null)
    {
        if (damage <= 0 || Pawn.State.Invincible)
        {
            return;
        }
        
        SoundManager.I.Combat.HitEnemy(gameObject);
        
        var damageInt = Mathf.RoundToInt(damage);
        Pawn.Health.AddHealth(damageInt * -1, attackType, attacker);
        
        // Flash only while the pawn survives the hit and has a skin.
        if (Pawn.SkinSet && Pawn.State.Alive)
        {
            Pawn.Skin.Flash();
        }
        
        // A cast is cancelled by damage only when its options include CancelOnDamageReceived.
        if (AbilityInCasting && CastingAbility is ICastAbilityEntity shouldCancelAbility)
        {
            if (shouldCancelAbility.Casting.Options.HasFlag(AbilityCastingOptions.CancelOnDamageReceived))
            {
                CancelCastingAbility();
            }
        }

        OnDamaged.Invoke(attacker);
        ActivateCombat();
        
        var player = Pawn as Player;
        // Reflection only applies when a player is hit by a known attacker.
        if (player != null && attacker != null)
        {
            ApplySpikedArmorEffect(damage, attacker, player);
        }

        // Stun uses the CombatStun attribute as its duration. Debuff damage and fatal hits never
        // stun.
        if (Pawn.State.Alive && attackType != AttackType.Debuff)
        {
            var combatStun = Pawn.Attributes.CombatStun.Value;
            if (combatStun > 0)
            {
                Pawn.Actions.FinishCurrentAction();
                Pawn.Actions.ExecuteAction(PawnActions.State.Stunned, combatStun, 420, combatStun);
                Pawn.Movement.SetMovementCooldown(combatStun);
            }
        }
        
        if (attackType == AttackType.Permanent)
        {
            return;
        }
        
        DamagePopUp(damageInt, attackType, player);
    }

    /// <summary>
    /// Knockback strength scales by one minus the target's resistance. For example, KnockbackBack
    /// 10 with resistance 0.25 gives 7.5. A resistance of 1 or more cancels it. The back force
    /// points from attacker to target, and the up force uses the attacker's up axis.
    /// </summary>
    private void HandleKnockback(Pawn targetPawn)
    {
        var pawnResistance = targetPawn.Attributes.KnockbackResistance.Value;
        if (pawnResistance >= 1)
        {
            return;
        }

        var pawnTransform = Pawn.Skin.transform;
        var forceDirection = (targetPawn.Skin.transform.position - pawnTransform.position).normalized;

        var forceBackModifier = Pawn.Attributes.KnockbackBack.Value;
        var forceUpModifier = Pawn.Attributes.KnockbackUp.Value;

        var forceBackSum = forceDirection * (forceBackModifier - pawnResistance * forceBackModifier);
        var forceUpSum = pawnTransform.up * (forceUpModifier - pawnResistance * forceUpModifier);
        
        targetPawn.Movement.AddForce(forceBackSum + forceUpSum);
    }

    /// <summary>
    /// VFX are spawned at the skin's center under the casting key. Their simulation speed matches
    /// the casting animation multiplier.
    /// </summary>
    private void SpawnCastingVfx(ICastAbilityEntity castAbilityEntity, float castingAnimationSpeedMultiplier)
    {
        var effectSettings = new EffectSettings(Pawn.Skin.CenterPoint, new EffectModuleSettings() { SimulationSpeed = castingAnimationSpeedMultiplier });
        var builder = new EffectBuilder(castAbilityEntity.Casting.CastingVfx.ToArray(), _castingKey, effectSettings);
        
        EffectManager.Spawn(builder);
    }
    
    /// <summary>
    /// Plays at the tip of the equipped tool, and only when a tool is equipped.
    /// </summary>
    private void SpawnTooltipVfx(ICastAbilityEntity castAbilityEntity, float castingAnimationSpeedMultiplier)
    {
        if (!Pawn.Inventory.ToolEquipped)
        {
            return;
        }
        
        var effectSettings = new EffectSettings(Pawn.Inventory.Tool.End, new EffectModuleSettings() { SimulationSpeed = castingAnimationSpeedMultiplier });
        var builder = new EffectBuilder(castAbilityEntity.Casting.ToolTipVfx.ToArray(), _castingKey, effectSettings);
        
        EffectManager.Spawn(builder);
    }

    /// <summary>
    /// Reflects damage back to the attacker: the sum of all spiked-armor effect values times the
    /// damage, with a minimum of 1. For example, values 0.1 and 0.2 on a 20-damage hit reflect 6,
    /// while a 2-damage hit reflects 1. No effects means no reflection.
    /// </summary>
    private void ApplySpikedArmorEffect(float damage, Pawn attacker, Player player)
    {
        var spikeModifier = 0.0f;
        var spikedArmorEffects = player.Effects.Get<SpikedArmorEffectRecord>();
        
        if (spikedArmorEffects.Count == 0)
        {
            return;
        }
        
        spikedArmorEffects.ForEach(effect =>
        {
            spikeModifier += effect.Value;
        });

        var damageDealt = damage * spikeModifier;

        if (damageDealt < 1)
        {
            damageDealt = 1;
        }
        
        attacker.Combat.Damage(damageDealt, AttackType.Melee, Pawn);
    }

    /// <summary>
    /// Popups are skipped for zero damage, a disabled billboard, and None or Shark attacks. They
    /// appear 1.25 units below the billboard along its up axis.
    /// </summary>
    private void DamagePopUp(int damage, AttackType attackType, Player player)
    {
        if (damage <= 0) return;
        if (!Pawn.Billboard.Enabled || attackType == AttackType.None || attackType == AttackType.Shark) return;

        var directionOffset = Pawn.Billboard.Value.position - (Pawn.Billboard.Value.up * 1.25f);
        var damageString = $"-{damage.FormatNumber()}";

        // Non-player pawns spawn one popup per player in the current level. Each uses that
        // player's camera rotation and layer, so every player's view shows it.
        if (Pawn.Data.Type != PawnType.Player)
        {
            Transform parent = Pawn.Billboard.Value;
            InfoPopup prefab = AssetManager.I.Assets.InfoPopupWorldDamageDefault;
            foreach (var p in LevelManager.I.CurrentLevel.Players)
            {
                Pawn.Level.SpawnWorldPopup(prefab, damageString, directionOffset,
                    p.CameraController.Rotation, Vector3.one, parent, p.CameraController.gameObject.layer, p);
            }
            
            return;
        }

        // A damaged player sees the popup only in their own view, and not in god mode.
        if (DebugPanel.godModeEnabled || player == null) return;
        Pawn.Level.SpawnWorldPopup(AssetManager.I.Assets.InfoPopupWorldDamagePlayer, damageString, directionOffset,
            player.CameraController.Rotation, Vector3.one, Pawn.Billboard.Value,
            player.CameraController.gameObject.layer, player);
    }

    /// <summary>
    /// Opens a combat window of the given duration, one second by default. OnUpdate closes it. Any
    /// Pickup interactions are cleared when combat starts.
    /// </summary>
    public void ActivateCombat(float duration = 1f)
    {
        _active = true;
        StartTime = Time.time;
        EndTime = Time.time + duration;
        
        Pawn.Actions.ClearInteractions(typeof(Pickup));
    }

    /// <summary>
    /// OnDeath and OnDespawn do the same cleanup: the animator action resets, then any cast is
    /// cancelled, then all ability state is reset.
    /// </summary>
    public override void OnDeath() 
    {
        if (Pawn.Skin)
        {
            Pawn.Skin.Animator.SetInteger(AnimHash.ActionType, 0);
        }
        
        CancelCastingAbility();
        ResetAbilities();
    }

    public override void OnDespawn()
    {
        if (Pawn.Skin)
        {
            Pawn.Skin.Animator.SetInteger(AnimHash.ActionType, 0);
        }
        
        CancelCastingAbility();
        ResetAbilities();
    }

    /// <summary>
    /// Pickaxe and Axe attacks use the gather cooldown, and Sword attacks use the attack cooldown.
    /// Any other tool type never has a cooldown.
    /// </summary>
    public bool AttackHasCooldown(ToolType toolType)
    {
        switch (toolType)
        {
            case ToolType.Pickaxe:
            case ToolType.Axe:
                if (Pawn.Combat.GatherCooldown > 0)
                {
                    return true;
                }
                break;
            case ToolType.Sword:
                if (Pawn.Combat.AttackCooldown > 0)
                {
                    return true;
                }
                break;
        }
        
        return false;
    }
    
    /// <summary>
    /// Combines ability id and pawn name, for example "7_Goblin". Players also get their index, so
    /// two players with the same name keep separate keys.
    /// </summary>
    private string GetUniqueCastingKey()
    {
        var key = $"{CastingAbility.Id}_{Pawn.name}";
        
        if (Pawn is Player player)
        {
            key += $"_{player.Index}";
        }

        return key;
    }
    
    /// <summary>
    /// Destroys the cast VFX, resets each ability and kills both processes. The null check allows
    /// calls before Initialize has set the process manager.
    /// </summary>
    private void ResetAbilities()
    {
        
        if (_castingKey != null)
        {
            EffectManager.Destroy(_castingKey);
        }
        
        Abilities.ForEach(ability => ability.Reset());

        if (ProcessManager != null)
        {
            ProcessManager.Kill(_activeAbilityProcess);
            ProcessManager.Kill(_abilityCastingProcess);
        }

        _activeAbility = null;
        CastedAbility = null;
        CastingAbility = null;
    }

}
