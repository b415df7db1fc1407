/*
 * Serialized base for ability assets. It holds the settings every ability shares: priority,
 * cooldown, required tools, hit-marker prefab, animation id, damage zones, instant modifiers and
 * effects, and VFX. Each concrete subclass adds its own tuning fields and overrides CreateEntity
 * to build the runtime entity that plays the ability, and entities read all values through the
 * read-only properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.Repositories.AbilityRepository.Abilities.DamageZone;
using Data.Repositories.AbilityRepository.Entities;
using Data.Repositories.EffectRepository.Effects.Records;
using Managers.Effect;
using Pawns.Attributes;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Data.Repositories.AbilityRepository.Abilities
{
    public abstract class AbilityRecord : ScriptableObject
    {
        [field: SerializeField]
        public bool DebugEnabled { get; private set; }
        [SerializeField, Tooltip("Higher priority means that it will be triggered first.")]
        private int priority;
        [SerializeField]
        private int cooldown = 10;
        [SerializeField]
        private List<ToolType> requiredTool = new();
        [SerializeField]
        private GameObject hitMarker;
        [Space]
        [SerializeField]
        private int animationId;
        [Space]
        [SerializeField]
        private DamageZonesRecord[] damageZones = Array.Empty<DamageZonesRecord>();
        [Space]
        [SerializeField]
        private List<AttributeModifier> instantModifiers = new();
        [Space]
        [SerializeField]
        private List<EffectRecord> instantEffects = new();
        [Space]
        [SerializeField]
        private List<Effect> vfx = new();

        /// <summary>
        /// Each subclass returns its matching entity and passes itself in, so the entity can read
        /// this record's settings.
        /// </summary>
        public abstract IAbilityEntity CreateEntity();

        /// <summary>
        /// The asset's Unity object name serves as the ability id.
        /// </summary>
        public string Id => name;
        public int Priority => priority;
        public int Cooldown => cooldown;
        public List<ToolType> RequiredTool => requiredTool;
        /// <summary>
        /// Flattens every zone of every DamageZonesRecord into a fresh list on each read, so two
        /// records holding 2 and 3 zones give 5.
        /// </summary>
        public List<DamageZoneRecord> DamageZones => damageZones.SelectMany(record => record.Zones).ToList();
        public List<AttributeModifier> InstantModifiers => instantModifiers;
        public List<EffectRecord> InstantEffects => instantEffects;
        public List<Effect> Vfx => vfx;
        public GameObject HitMarker => hitMarker;
        public int AnimationId => animationId;
    }
}
