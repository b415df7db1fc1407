/*
 * Tracks a pawn's current and maximum health and clamps every change to that range. Every change
 * goes through SetHealth, which also fires one-shot threshold events, delays regeneration after
 * damage and triggers death at zero. Regeneration then adds health each update once the delay has
 * passed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PawnHealth : PawnComponent
{
    [SerializeField] protected int healthCurrent;
    [SerializeField] protected int healthFull;
    
    public int HealthCurrent => healthCurrent;
    public int HealthFull => healthFull;
    public bool IsFullHealth => healthCurrent == healthFull;

    public List<HealthEvent> HealthEvens { get; set; } = new List<HealthEvent> { };
    public bool RegenerationEnabled { get; set; } = true;

    private float _healthRegeneratedTime;
    private float _healthRegenerationTime;

    public override void Initialize(Pawn pawn)
    {
        base.Initialize(pawn);
        // Keeps the maximum in step with the Health attribute. OnDeath and OnDespawn remove this
        // subscription.
        Pawn.Attributes.Health.OnAttributeUpdated += ResetHealth;
        Pawn.State.Invincible = false;
    }

    public override void Setup()
    {
        SetFullHealth();
    }

    public override void OnUpdate(float deltaTime)
    {
        if (!RegenerationEnabled || !Pawn.State.Alive) return;

        // Heals once per update call, not per second. The amount is the full health divided by the
        // rate, at least 1. For example, full 100 with rate 20 heals 5 per update.
        if (Pawn.Data.HealthRegenerationRate > 0 && Time.time > _healthRegenerationTime)
        {
            if (healthCurrent < healthFull)
            {
                var healthAmount = Mathf.Max(1, Mathf.FloorToInt(HealthFull/ Pawn.Data.HealthRegenerationRate));
                AddHealth(healthAmount, AttackType.None);
            }
            else if(Time.time > _healthRegeneratedTime)
            {
                if (Pawn.PawnBillboardController)
                    Pawn.PawnBillboardController.ReleaseAll();
            }
        }
    }
    
    public override void OnDeath()
    {
        Pawn.Attributes.Health.OnAttributeUpdated -= ResetHealth;
        base.OnDeath();
    }

    public override void OnDespawn()
    {
        Pawn.Attributes.Health.OnAttributeUpdated -= ResetHealth;
        base.OnDespawn();
    }

    public void AddHealth(int amount, AttackType attackType, Pawn attacker = null)
    {
        SetHealth(healthCurrent + amount, attackType, attacker);
        if (Pawn.PawnBillboardController == null || !(Pawn is Player player)) return;

        Pawn.PawnBillboardController.GetEntity(player);
    }

    /// <summary>
    /// Invincibility blocks only decreases, and nothing changes while the application is quitting.
    /// When updateFull is set, the maximum is replaced before clamping, which is how SetFullHealth
    /// raises or lowers it.
    /// </summary>
    public virtual void SetHealth(int amount, AttackType attackType, Pawn attacker = null, bool updateFull = false)
    {
        if (Pawn.State.Invincible && amount < healthCurrent || GameManager.QuittingApplication)
        {
            return;
        }
        
        if (updateFull)
        {
            healthFull = amount;
        }

        switch (attackType)
        {
            case AttackType.None:
            case AttackType.Shark:
                break;
            default:
                // Damage of any type other than None or Shark pushes back the start of
                // regeneration.
                _healthRegenerationTime = Time.time + Pawn.Data.HealthRegenerationDelay;
                break;
        }

        if (amount < healthCurrent && HealthEvens.Count > 0)
        {
            // Threshold events receive the unclamped new value, before the clamp below.
            ExecuteHealthEvents(amount);
        }

        if (amount < healthCurrent && Pawn.Skin)
        {
            Pawn.Skin.ExecuteHealthEvents(amount);
        }
        
        // Health is clamped to between 0 and full. Reaching zero calls Death and skips the
        // full-health timer.
        healthCurrent = Mathf.Min(Mathf.Max(amount, 0), healthFull);
        
        if (healthCurrent <= 0)
        {
            Pawn.Death(attackType, attacker);
            return;
        }

        if (healthCurrent == healthFull)
        {
            _healthRegeneratedTime = Time.time + 2f;
        }
    }

    public void SetFullHealth()
    {
        if (!Pawn)
        {
            return;
        }
        
        var fullHealth = Pawn.Attributes.Health.Value;
        
        SetHealth(fullHealth, AttackType.None, null, true);

        if (Pawn.PawnBillboardController == null) return;

        var entities = Pawn.PawnBillboardController.GetAllEntities();

        foreach (var entity in entities)
        {
            if (entity is PawnUI ui)
            {
                ui.SetHealth(HealthCurrent);
            }
        }
    }

    /// <summary>
    /// Fires every event whose threshold is at or above the new health fraction, then removes it so
    /// it fires only once. For example, full 200 and new health 50 gives 0.25, so events at 0.5 and
    /// 0.25 fire and one at 0.1 stays. The i-- step keeps the loop index right after each removal.
    /// </summary>
    private void ExecuteHealthEvents(float newHealth)
    {
        var healthPercent = Mathf.InverseLerp(0, healthFull, newHealth);

        for (int i = 0; i < HealthEvens.Count; i++)
        {
            if(healthPercent > HealthEvens[i].HealthPercent) continue;
            
            HealthEvens[i].OnHealthChanged.Invoke();
            HealthEvens.RemoveAt(i);
            i--;
        }
    }

    /// <summary>
    /// Refills only when health is already full, so a damaged pawn keeps its current health and
    /// maximum when the attribute changes.
    /// </summary>
    private void ResetHealth()
    {
        if (!IsFullHealth)
        {
            return;
        }

        SetFullHealth();
    }
}
