/*
 * A pawn component that holds the live attribute set. Initialize builds one runtime attribute per
 * base attribute from the pawn's data, or rebinds existing ones. For NPCs with a scaling record,
 * it then adds player-count modifiers and reapplies them when split-screen changes. Other systems
 * add and remove modifiers under a string key, and each modifier is routed by its Type to the
 * matching entry in _attributes. Death and despawn reset every attribute, which clears its
 * modifiers and base subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using InputManagement;
using Managers;
using UnityEngine;

namespace Pawns.Attributes
{
    [Serializable]
    public class PawnAttributes : PawnComponent
    {
        [field: SerializeField] public IntAttribute Damage { get; private set; }
        [field: SerializeField] public IntAttribute AbilityDamage { get; private set; }
        [field: SerializeField] public IntAttribute Health { get; private set; }
        [field: SerializeField] public Attribute GroundMovementSpeedMultiplier { get; private set; }
        [field: SerializeField] public Attribute WaterMovementSpeedMultiplier { get; private set; }
        [field: SerializeField] public Attribute KnockbackResistance { get; private set; }
        [field: SerializeField] public Attribute KnockbackUp { get; private set; }
        [field: SerializeField] public Attribute KnockbackBack { get; private set; }
        [field: Space]
        [field: SerializeField] public Attribute FireResistance { get; private set; }
        [field: SerializeField] public Attribute PoisonResistance { get; private set; }
        [field: SerializeField] public Attribute FreezeResistance { get; private set; }
        [field: SerializeField] public Attribute CurseResistance { get; private set; }
        [field: Space]
        [field: SerializeField] public Attribute CombatStun { get; private set; }
        [field: SerializeField] public Attribute AttackRange { get; private set; }
        [field: SerializeField] public Attribute AttackDuration { get; private set; }
        [field: SerializeField] public Attribute AttackSpeed { get; private set; }
        [field: SerializeField] public Attribute GatherSpeed { get; private set; }

        /// <summary>
        /// Holds the same objects as the properties, gathered in one array so that type lookups,
        /// key removal and reset can loop over them. It is null until the first Initialize.
        /// </summary>
        private IAttribute[] _attributes;

        /// <summary>
        /// Set only for NPCs whose data has a scaling record; its Id is the key for the scaling
        /// modifiers.
        /// </summary>
        private AttributeScalingRecord _attributeScaling;
        
        public override int ExecutionOrder => -2;
        
        /// <summary>
        /// Removing a handler that was never added has no effect, so pawns that never subscribed
        /// pass through too.
        /// </summary>
        public override void OnReturn()
        {
            if (InputManager.I)
            {
                InputManager.I.OnSplitScreenUpdated -= UpdateScalingModifiers;
            }
           
            base.OnReturn();
        }

        /// <summary>
        /// Does the same unsubscribe as OnReturn for a destroyed component. It is virtual so
        /// PlayerAttributes can extend it.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (InputManager.I)
            {
                InputManager.I.OnSplitScreenUpdated -= UpdateScalingModifiers;
            }
        }

        /// <summary>
        /// Attributes must exist before the scaling modifiers are added, because ApplyModifier
        /// looks them up in _attributes.
        /// </summary>
        public override void Initialize(Pawn pawn)
        {
            base.Initialize(pawn);
            UpdateAttributes(Pawn.Data.BaseAttributes);
            InitializeScalingModifiers();
        }
        
        /// <summary>
        /// Resets before calling base, so attributes lose their modifiers and base subscriptions.
        /// Values stop following base changes until Initialize rebinds them.
        /// </summary>
        public override void OnDeath()
        {
            ResetAttributes();
            base.OnDeath();
        }
        
        public override void OnDespawn()
        {
            ResetAttributes();
            base.OnDespawn();
        }

        /// <summary>
        /// A null key or modifier is ignored. A modifier whose Type has no attribute is dropped
        /// silently, and the attribute itself may also reject it.
        /// </summary>
        public void Add(string newModifierKey, AttributeModifier newModifier)
        {
            if (newModifierKey is null || newModifier is null)
            {
                return;
            }
            
            ApplyModifier(newModifierKey, newModifier);
        }

        public void Add(string newModifierKey, IEnumerable<AttributeModifier> newModifiers)
        {
            if (newModifierKey is null)
            {
                return;
            }
            
            ApplyModifiers(newModifierKey, newModifiers);
        }

        /// <summary>
        /// Matching is done by the attribute's Remove against a PawnAttributeModifier rebuilt from
        /// this key and modifier, so both must match what was added.
        /// </summary>
        public void Remove(string oldModifierKey, AttributeModifier oldModifier)
        {
            if (oldModifierKey is null || oldModifier is null)
            {
                return;
            }
            
            RemoveModifier(oldModifierKey, oldModifier);
        }
        
        public void Remove(string oldModifierKey, IEnumerable<AttributeModifier> oldModifiers)
        {
            if (oldModifierKey is null || oldModifiers is null)
            {
                return;
            }
            
            RemoveModifiers(oldModifierKey, oldModifiers);
        }

        /// <summary>
        /// Clears this key from every attribute, whatever their types.
        /// </summary>
        public void RemoveAll(string oldModifierKey)
        {
            if (oldModifierKey is null)
            {
                return;
            }
            
            RemoveModifiers(oldModifierKey);
        }

        /// <summary>
        /// Swaps one source's modifiers for another's. Everything under the old key goes, then the
        /// new list is added. A null old key skips the removal, and a null new key skips the add.
        /// </summary>
        public void Modify(string oldModifierKey, string newModifierKey, IEnumerable<AttributeModifier> newModifiers)
        {
            RemoveAll(oldModifierKey);
            Add(newModifierKey, newModifiers);
        }

        /// <summary>
        /// Removes only the listed old modifiers instead of everything under the key, so other
        /// modifiers sharing that key stay in place.
        /// </summary>
        public void Modify(string oldModifierKey, IEnumerable<AttributeModifier> oldModifiers, string newModifierKey, IEnumerable<AttributeModifier> newModifiers)
        {
            if (oldModifierKey is not null)
            {
                RemoveModifiers(oldModifierKey, oldModifiers);
            }

            Add(newModifierKey, newModifiers);
        }

        /// <summary>
        /// The speed is 1 with no tool equipped. Otherwise it is AttackSpeed for swords and
        /// GatherSpeed for other tools, multiplied by AttackDuration. For example, AttackSpeed 2
        /// with AttackDuration 0.5 gives 1.
        /// </summary>
        public float GetAnimationSpeed()
        {
            var attackSpeed = 1f;

            if (Pawn.Inventory.ToolEquipped)
            {
                attackSpeed = Pawn.Inventory.Tool.ToolData.Type.Equals(ToolType.Sword) ? Pawn.Attributes.AttackSpeed.Value : Pawn.Attributes.GatherSpeed.Value;
            }

            return attackSpeed * Pawn.Attributes.AttackDuration.Value / 1f;
        }
        
        /// <summary>
        /// Debuff types not listed have no resistance and return 0.
        /// </summary>
        public float GetDebuffResistance(PawnDebuffType type)
        {
            return type switch
            {
                PawnDebuffType.Fire   => FireResistance.Value,
                PawnDebuffType.Poison => PoisonResistance.Value,
                PawnDebuffType.Freeze => FreezeResistance.Value,
                PawnDebuffType.Curse  => CurseResistance.Value,
                _ => 0,
            };
        }
        
        /// <summary>
        /// Modifier types with no runtime attribute are ignored.
        /// </summary>
        private void RemoveModifier(string modifierKey, AttributeModifier modifier)
        {
            var attribute = GetAttribute(modifier.Type);
            
            if (attribute == null)
            {
                return;
            }
            
            var modifierData = new PawnAttributeModifier(modifierKey, modifier);
            
            attribute.Remove(modifierData);
        }
        
        /// <summary>
        /// Visits every attribute, because the key alone does not say which attributes hold its
        /// modifiers.
        /// </summary>
        private void RemoveModifiers(string modifierKey)
        {
            foreach (var attribute in _attributes)
            {
                attribute.RemoveAll(modifierKey);
            }
        }
        
        private void RemoveModifiers(string modifierKey, IEnumerable<AttributeModifier> modifiers)
        {
            foreach (var modifier in modifiers)
            {
                RemoveModifier(modifierKey, modifier);
            }
        }
        
        private void ApplyModifier(string modifierKey, AttributeModifier modifier)
        {
            var attribute = GetAttribute(modifier.Type);
            
            if (attribute == null)
            {
                return;
            }
            
            var modifierData = new PawnAttributeModifier(modifierKey, modifier);
            
            attribute.Add(modifierData);
        }
        
        private void ApplyModifiers(string modifierKey, IEnumerable<AttributeModifier> modifiers)
        {
            foreach (var modifier in modifiers)
            {
                ApplyModifier(modifierKey, modifier);
            }
        }
        
        /// <summary>
        /// Linear search returning the attribute with that Type, or null. InitializeAttributes
        /// creates exactly one attribute per type, so the first match is the only one.
        /// </summary>
        private IAttribute GetAttribute(AttributeModifierType modifierType) => _attributes.FirstOrDefault(attribute => attribute.Type == modifierType);
        
        /// <summary>
        /// Damage, AbilityDamage and Health are integer attributes; the other fourteen use
        /// Attribute. Lookups go by Type, so the order of the array does not matter.
        /// </summary>
        private void InitializeAttributes(BaseAttributes baseAttributes)
        {
            Damage = new IntAttribute(baseAttributes.Damage, AttributeModifierType.Damage);
            AbilityDamage = new IntAttribute(baseAttributes.AbilityDamage, AttributeModifierType.AbilityDamage);
            Health = new IntAttribute(baseAttributes.Health, AttributeModifierType.Health);
            GroundMovementSpeedMultiplier = new Attribute(baseAttributes.GroundMovementSpeedMultiplier, AttributeModifierType.MovementIncreaseOnGround);
            WaterMovementSpeedMultiplier = new Attribute(baseAttributes.WaterMovementSpeedMultiplier, AttributeModifierType.MovementIncreaseInWater);
            KnockbackResistance = new Attribute(baseAttributes.KnockbackResistance, AttributeModifierType.KnockbackResistance);
            KnockbackUp = new Attribute(baseAttributes.KnockbackUp, AttributeModifierType.KnockbackUp);
            KnockbackBack = new Attribute(baseAttributes.KnockbackBack, AttributeModifierType.KnockbackBack);
            FireResistance = new Attribute(baseAttributes.FireResistance, AttributeModifierType.FireResistance);
            PoisonResistance = new Attribute(baseAttributes.PoisonResistance, AttributeModifierType.PoisonResistance);
            FreezeResistance = new Attribute(baseAttributes.FreezeResistance, AttributeModifierType.FreezeResistance);
            CurseResistance = new Attribute(baseAttributes.CurseResistance, AttributeModifierType.CurseResistance);
            CombatStun = new Attribute(baseAttributes.CombatStun, AttributeModifierType.CombatStun);
            AttackRange = new Attribute(baseAttributes.AttackRange, AttributeModifierType.AttackRange);
            AttackDuration = new Attribute(baseAttributes.AttackDuration, AttributeModifierType.AttackDuration);
            AttackSpeed = new Attribute(baseAttributes.AttackSpeed, AttributeModifierType.AttackSpeed);
            GatherSpeed = new Attribute(baseAttributes.GatherSpeed, AttributeModifierType.GatherSpeed);

            _attributes = new IAttribute[]
            {
                Damage,
                AbilityDamage,
                Health,
                GroundMovementSpeedMultiplier,
                WaterMovementSpeedMultiplier,
                KnockbackResistance,
                KnockbackUp,
                KnockbackBack,
                FireResistance,
                PoisonResistance,
                FreezeResistance,
                CurseResistance,
                CombatStun,
                AttackRange,
                AttackDuration,
                AttackSpeed,
                GatherSpeed,
            };
        }
        
        /// <summary>
        /// The first call builds new attributes. Later calls rebind the existing ones to the new
        /// base data without touching their modifier lists.
        /// </summary>
        private void UpdateAttributes(BaseAttributes baseAttributes)
        {
            if (_attributes.IsNullOrEmpty())
            {
                InitializeAttributes(baseAttributes);
                return;
            }
            
            // Walks every enum value, so each type with a runtime attribute needs a case in
            // BaseAttributes.GetBaseAttribute.
            foreach (AttributeModifierType attributeModifierType in Enum.GetValues(typeof(AttributeModifierType)))
            {
                var attribute = GetAttribute(attributeModifierType);

                if (attribute == null)
                {
                    continue;
                }
                
                var baseAttribute = baseAttributes.GetBaseAttribute(attributeModifierType);
                
                attribute.UpdateBaseAttribute(baseAttribute);
            }
        }

        private void InitializeScalingModifiers()
        {
            // Only NPCs with a scaling record get player-count modifiers. Others return before
            // subscribing, and _attributeScaling is not set for them.
            if (Pawn is not NPC npc)
            {
                return;
            }

            _attributeScaling = npc.Data.AttributeScaling;

            if (_attributeScaling == null)
            {
                return;
            }

            if (InputManager.I)
            {
                InputManager.I.OnSplitScreenUpdated += UpdateScalingModifiers;
            }
            
            ApplyScalingModifiers();
        }

        private void ApplyScalingModifiers()
        {
            // For example, 3 players select threePlayerModifiers, while 0 or more than 4 players
            // add nothing.
            var modifiers = _attributeScaling.GetModifiers(Pawn.Level.PlayerCount);

            if (modifiers.IsNullOrEmpty())
            {
                return;
            }

            foreach (var modifier in modifiers)
            {
                // Every scaling modifier shares the record's Id as its key, so
                // UpdateScalingModifiers can remove them all at once.
                Add(_attributeScaling.Id, modifier);
            }
        }
        
        private void UpdateScalingModifiers()
        {
            // Removing before reapplying keeps the scaling modifiers from stacking when the player
            // count changes.
            RemoveAll(_attributeScaling.Id);
            ApplyScalingModifiers();
        }
        
        /// <summary>
        /// Requires Initialize to have built _attributes.
        /// </summary>
        private void ResetAttributes()
        {
            foreach (var attribute in _attributes)
            {
                attribute.Reset();
            }
        }
    }
}
