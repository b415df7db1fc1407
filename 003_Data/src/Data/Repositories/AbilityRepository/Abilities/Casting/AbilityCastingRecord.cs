/*
 * Holds the inspector-set data for an ability's casting phase: its duration, animation id and
 * options, plus attribute modifiers, effect records and visual effects to apply or show. The asset
 * only stores these values and exposes them through read-only properties; nothing in this class
 * applies them.
 */
using System.Collections.Generic;
using Data.Repositories.EffectRepository.Effects.Records;
using Managers.Effect;
using Pawns.Attributes;
using UnityEngine;

namespace Data.Repositories.AbilityRepository.Abilities.Casting
{
    [CreateAssetMenu(fileName = "NewAbilityCastingRecord",menuName = "Records/Abilities/Casting", order = 9888)]
    public class AbilityCastingRecord : ScriptableObject
    {
        [SerializeField] private float duration;
        [SerializeField] private int animationId;
        [SerializeField] private AbilityCastingOptions options;
        
        /// <summary>
        /// The lists start empty rather than null, so a freshly created asset exposes usable empty
        /// collections.
        /// </summary>
        [Space]
        [SerializeField] private List<AttributeModifier> instantModifiers = new List<AttributeModifier>();

        [Space]
        [SerializeField] private List<EffectRecord> instantEffects = new List<EffectRecord>();

        [SerializeField] private List<Effect> castingVfx = new List<Effect>();
        [SerializeField] private List<Effect> toolTipVfx = new List<Effect>();

        public float Duration => duration;
        public int AnimationId => animationId;
        public AbilityCastingOptions Options => options;

        public List<AttributeModifier> InstantModifiers => instantModifiers;
        public List<EffectRecord> InstantEffects => instantEffects;
        
        public List<Effect> CastingVfx => castingVfx;
        public List<Effect> ToolTipVfx => toolTipVfx;
    }
}
