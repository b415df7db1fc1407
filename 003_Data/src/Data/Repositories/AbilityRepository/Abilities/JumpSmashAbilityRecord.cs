/*
 * Extends the smash asset with a jump phase. JumpSmashAbilityEntity holds the animation paused for
 * InAirDuration seconds and can chase the player at TargetFollowSpeedMultiplier. It applies
 * JumpEffects from the jump animation event until impact, and spawns JumpVfx when the ability
 * starts.
 */
using System.Collections.Generic;
using Data.Repositories.AbilityRepository.Entities;
using Data.Repositories.EffectRepository.Effects.Records;
using Managers.Effect;
using UnityEngine;

namespace Data.Repositories.AbilityRepository.Abilities
{
    [CreateAssetMenu(fileName = "JumpSmashAbilityRecord", menuName = "Records/Abilities/Jump Smash")]
    public class JumpSmashAbilityRecord : SmashAbilityRecord
    {
        /// <summary>
        /// Seconds the animator stays frozen at the jump pause point; the entity's loop still runs
        /// for at least one frame when this is 0.
        /// </summary>
        [SerializeField]
        private float inAirDuration;
        [SerializeField]
        private bool followTarget;
        [SerializeField]
        private float targetFollowSpeedMultiplier = 1f;
        [SerializeField]
        private List<EffectRecord> jumpEffects = new();
        [SerializeField]
        private List<Effect> jumpVfx = new();

        public float InAirDuration => inAirDuration;
        public bool FollowTarget => followTarget;
        public float TargetFollowSpeedMultiplier => targetFollowSpeedMultiplier;
        public List<EffectRecord> JumpEffects => jumpEffects;
        public List<Effect> JumpVfx => jumpVfx;
        private string JumpAnimationEvent => "SmashJumped";
        private string JumpPausePointAnimationEvent => "SmashJumpPausePoint";

        public override IAbilityEntity CreateEntity() => new JumpSmashAbilityEntity(this);
    }
}
