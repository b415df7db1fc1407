using System;
using Data;
using Managers.Effect;
using UnityEngine;
using World;

/// <summary>
///     A central class for managing all pawn particles.
/// </summary>
[Serializable]
public class PawnParticles : MonoBehaviour
{
    #region Properties - Statuses
    /// <summary>
    ///     A particle effect for swimming status.
    /// </summary>
    [SerializeField]
    private Optional<ParticleSystem> swimmingEffect;

    /// <summary>
    /// SetMovementType reads this Value without checking Enabled, so a swimming effect must be
    /// assigned on every skin whose movement can switch type.
    /// </summary>
    public Optional<ParticleSystem> SwimmingEffect
    {
        get => this.swimmingEffect;
    }
    #endregion Properties - Statuses
    #region Properties - States

    /// <summary>
    ///     A particle effect array for spawned state.
    /// </summary>
    [Space, SerializeField]
    private Optional<Effect[]> spawnEffects;

    /// <summary>
    /// Spawned at the center point when a skin is first set up, but not while the coop screen is
    /// open.
    /// </summary>
    public Optional<Effect[]> SpawnEffects
    {
        get => this.spawnEffects;
    }

    /// <summary>
    ///     A particle effect array for change state.
    /// </summary>
    [SerializeField]
    private Optional<Effect[]> changeEffects;

    /// <summary>
    /// Spawned instead of the spawn effects when a skin replaces another on the same pawn.
    /// </summary>
    public Optional<Effect[]> ChangeEffects
    {
        get => this.changeEffects;
    }

    /// <summary>
    ///     A particle effect array for death default state.
    /// </summary>
    [SerializeField]
    private Optional<Effect[]> deathDefaultEffects;

    /// <summary>
    /// Used for every death that is not by shark, and always used on despawn.
    /// </summary>
    public Optional<Effect[]> DeathDefaultEffects
    {
        get => this.deathDefaultEffects;
    }

    /// <summary>
    ///     A particle effect array for death by shark state.
    /// </summary>
    [SerializeField]
    private Optional<Effect[]> deathSharkEffects;

    public Optional<Effect[]> DeathSharkEffects
    {
        get => this.deathSharkEffects;
    }
    #endregion Properties - States

    #region Properties - Debuffs
    /// <summary>
    ///     A particle effect array for sleep debuff.
    /// </summary>
    [Space, SerializeField]
    private Optional<Effect[]> sleepEffects;

    public Optional<Effect[]> SleepEffects
    {
        get => this.sleepEffects;
    }

    /// <summary>
    ///     A particle effect array for fire debuff.
    /// </summary>
    [Header("Debuffs"), SerializeField]
    private Optional<Effect[]> fireEffects;

    public Optional<Effect[]> FireEffects
    {
        get => this.fireEffects;
    }

    /// <summary>
    ///     A particle effect array for poison debuff.
    /// </summary>
    [SerializeField]
    private Optional<Effect[]> poisonEffects;

    public Optional<Effect[]> PoisonEffects
    {
        get => this.poisonEffects;
    }

    /// <summary>
    ///     A particle effect array for curse debuff.
    /// </summary>
    [SerializeField]
    private Optional<Effect[]> curseEffects;

    public Optional<Effect[]> CurseEffects
    {
        get => this.curseEffects;
    }

    /// <summary>
    ///     A particle effect array for frozen debuff.
    /// </summary>
    [SerializeField]
    private Optional<Effect[]> freezeEffects;

    public Optional<Effect[]> FreezeEffects
    {
        get => this.freezeEffects;
    }

    /// <summary>
    ///     A particle effect array for protection shield.
    /// </summary>
    [Header("Buffs"), Space, SerializeField]
    private Optional<Effect[]> protectionShieldEffects;

    public Optional<Effect[]> ProtectionShieldEffects
    {
        get => this.protectionShieldEffects;
    }
    #endregion

    #region Properties - Swoosh
    /// <summary>
    ///     When the weapon swings it will trigger this particle.
    /// </summary>
    [Header("Swoosh"), SerializeField]
    private ParticleSystem[] swoosh;

    /// <summary>
    /// The swoosh particles are a plain array with no Optional wrapper, so whatever reads them must
    /// cope with an empty or unassigned array itself.
    /// </summary>
    public ParticleSystem[] Swoosh
    {
        get => this.swoosh;
    }
    #endregion Properties - Swoosh

    #region Properties - Teleport
    /// <summary>
    ///     Particles to play for pawn's teleport action.
    /// </summary>
    [Header("Teleport"), SerializeField]
    private ParticleSystem teleport;

    /// <summary>
    /// A single system, so it is null when nothing is assigned in the inspector.
    /// </summary>
    public ParticleSystem Teleport
    {
        get => this.teleport;
    }
    #endregion Properties - Teleport

    #region Properties - Level Up
    /// <summary>
    ///     Particles to play for pawn's level up action.
    /// </summary>
    [Header("Level Up"), SerializeField]
    private LevelUpEffectController levelUpEffectController;

    public LevelUpEffectController LevelUpEffectController
    {
        get => this.levelUpEffectController;
    }

    /// <summary>
    ///     A particle effect array for level up.
    /// </summary>
    [SerializeField]
    private Optional<Effect[]> levelUpEffects;

    public Optional<Effect[]> LevelUpEffects
    {
        get => this.levelUpEffects;
    }
    #endregion Properties - Level Up

    #region Methods - GetPawnParticles
    /// <summary>
    /// Picks the configured effects for a debuff. A disabled or null entry, and any debuff type not
    /// listed here (sleep included), gives an empty array, so callers can iterate the result
    /// without checking for null.
    /// </summary>
    public Effect[] GetDebuffTypeParticles(PawnDebuffType type)
    {
        var particles = type switch
        {
            PawnDebuffType.Fire => this.fireEffects.Enabled && this.fireEffects.Value != null
                ? this.fireEffects.Value
                : Array.Empty<Effect>(),
            PawnDebuffType.Poison => this.poisonEffects.Enabled && this.poisonEffects.Value != null
                ? this.poisonEffects.Value
                : Array.Empty<Effect>(),
            PawnDebuffType.Freeze => this.freezeEffects.Enabled && this.freezeEffects.Value != null
                ? this.freezeEffects.Value
                : Array.Empty<Effect>(),
            PawnDebuffType.Curse => this.curseEffects.Enabled && this.curseEffects.Value != null
                ? this.curseEffects.Value
                : Array.Empty<Effect>(),
            _ => Array.Empty<Effect>()
        };

        return particles;
    }
    #endregion Methods - GetPawnParticles
}
