/*
 * Tracks the effects active on one pawn, grouped by the context they were applied with, and drives
 * their start, per-frame update and stop. Adding always ends in ApplyEffect, either directly with
 * an entity or through the effect repository's callback for a record. Removing stops an entity at
 * once but only queues it, and the queue is drained at the start of the next OnUpdate, before
 * effects update. Timed effects are wired to remove themselves when they finish. Queries match by
 * record Type string or by Id, and the return, death, despawn and destroy hooks clear every
 * clearable context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.Repositories.EffectRepository.Effects.Entities;
using Data.Repositories.EffectRepository.Effects.Records;
using UnityEngine;

namespace Data.Repositories.EffectRepository
{
    [Serializable]
    public class PawnEffects : PawnComponent
    {
        /// <summary>
        /// Effects applied with equal contexts share one list. A list is created on the first add
        /// and dropped when RemoveExpiredEffects empties it, while ClearEffects removes whole
        /// contexts directly.
        /// </summary>
        protected readonly Dictionary<EffectApplicationContext, List<EffectEntity>> ActiveEffects = new();
        /// <summary>
        /// Holds entities that are already stopped but still listed in ActiveEffects; until the
        /// next OnUpdate they remain visible to Values, Has and Get.
        /// </summary>
        protected readonly List<EffectEntity> EffectsToRemove = new();
        
        public override int ExecutionOrder => -1;

        /// <summary>
        /// Flattens every context's list into one lazy sequence, so it reflects the lists at the
        /// moment it is enumerated.
        /// </summary>
        public IEnumerable<EffectEntity> Values => ActiveEffects.Values.SelectMany(effects => effects);
        
        public event Action<EffectEntity, EffectApplicationContext> OnEffectRemoved;
        public event Action<EffectEntity, EffectApplicationContext> OnEffectAdded;
        
        public override void OnReturn() => ClearEffects();

        private void OnDestroy() => ClearEffects();
        
        public override void Setup()
        {
            var applicationContext = new EffectApplicationContext
            {
                source = Pawn,
                saveContext = EffectSaveContext.Default
            };

            // Default effects from the pawn's data are applied with the Default save context and
            // the pawn as their source.
            ApplyEffects(Pawn.Data.DefaultEffects, applicationContext);
        }

        public override void OnDeath() => ClearEffects();

        public override void OnDespawn() => ClearEffects();

        public override void OnUpdate(float deltaTime)
        {
            // Queued removals are applied first, so effects stopped since the last frame are not
            // updated again.
            RemoveExpiredEffects();
            
            foreach (var effect in Values)
                effect.Update(deltaTime);
        }

        private void RemoveExpiredEffects()
        {
            foreach (var effect in EffectsToRemove)
            {
                // Finds the context whose list holds this exact entity.
                var entityActiveSource = ActiveEffects.FirstOrDefault(pair => pair.Value.Any(entity => ReferenceEquals(entity, effect)));

                // Nothing is found when the entity was cleared along with its context or was
                // queued twice. The later copy is skipped, so OnEffectRemoved fires once per
                // entity.
                if (entityActiveSource.IsDefault())
                    continue;
                
                entityActiveSource.Value.Remove(effect);
                OnEffectRemoved?.Invoke(effect, entityActiveSource.Key);
                    
                // Empty lists are dropped, so a context key exists only while it has effects.
                if (entityActiveSource.Value.Count == 0)
                    ActiveEffects.Remove(entityActiveSource.Key);
            }

            EffectsToRemove.Clear();
        }
        
        public List<T> Get<T>() where T : EffectRecord
        {
            // Matches records whose Type equals the short class name of T. The shown records set
            // Type to their own class name with nameof, so Get<DebuffEffectRecord>() finds records
            // whose Type is "DebuffEffectRecord".
            var effectType = typeof(T).Name;
            
            var effects = Values.Where(entity => entity.Record.Type == effectType).ToList();
            // When nothing matches, the result is a new empty list, never null.
            if (!effects.Any())
                return new List<T>();

            var castedEffects = new List<T>();
            effects.ForEach(effectEntity => castedEffects.Add(effectEntity.Record as T));

            return castedEffects;
        }

        public List<GatherIncreaseEffectRecord> GetGatherIncrease(ResourceType type)
        {
            var effects = Get<GatherIncreaseEffectRecord>();
            return effects.Where(effect => effect.ResourceType == type).ToList();
        }

        public SleepyHeadEffectRecord GetSleepyHead()
        {
            var effects = Get<SleepyHeadEffectRecord>();
            // Returns null when none is active; when several are active, it returns the first in
            // Values order.
            return effects.FirstOrDefault();
        }

        public bool Has(string type)
        {
            return Values.Any(entity => entity.Record.Type == type);
        }
        
        public bool HasSpecificEffect(string id)
        {
            return Values.Any(effect => effect.Id == id);
        }
        
        public bool HasImmunityEffect(PawnDebuffType debuffType)
        {
            var effects = Pawn.Effects.Get<ImmunityEffectRecord>();
            return effects.Any(immunityEffect => immunityEffect.ImmunityType == debuffType);
        }
        
        /// <summary>
        /// Ignores a null entity; otherwise the entity is stopped now and leaves the active lists
        /// on the next OnUpdate.
        /// </summary>
        public void Remove(EffectEntity oldEffect)
        {
            if (oldEffect == null)
                return;

            RemoveEffect(oldEffect);
        }
        
        public void Remove(IEnumerable<EffectEntity> oldEffects) => RemoveEffects(oldEffects);
        
        /// <summary>
        /// Removes only the first entity whose Id equals the record's Id, taken from the first
        /// context that holds one.
        /// </summary>
        public void Remove(EffectRecord oldEffect)
        {
            if (oldEffect == null)
                return;
            
            RemoveEffect(oldEffect);
        }

        public void Remove(IEnumerable<EffectRecord> oldEffects) => RemoveEffects(oldEffects);
        
        public void RemoveDebuff(PawnDebuffType debuffType)
        {
            // Exits early when no debuff records are active at all.
            if (!Has(nameof(DebuffEffectRecord)))
                return;
            
            var debuffs = Get<DebuffEffectRecord>()
                .Where(debuff => debuff.DebuffType == debuffType)
                .ToList();

            RemoveEffects(debuffs);
        }
        
        public void Add(EffectEntity newEffect, EffectApplicationContext applicationContext = default)
        {
            if (newEffect == null)
                return;
            
            ApplyEffect(newEffect, applicationContext);
        }

        public void Add(IEnumerable<EffectEntity> newEffects, EffectApplicationContext applicationContext = default) => 
            ApplyEffects(newEffects, applicationContext);
        
        /// <summary>
        /// The entity is fetched from the effect repository by the record's Id and applied in the
        /// callback, so the record passed in is used only for its Id.
        /// </summary>
        public void Add(EffectRecord newEffect, EffectApplicationContext applicationContext = default)
        {
            if (newEffect == null)
                return;
            
            AssetManager.I.Assets.EffectRepository.Get(newEffect.Id, entity => ApplyEffect(entity, applicationContext));
        }

        public void Add(IEnumerable<EffectRecord> newEffects, EffectApplicationContext applicationContext = default) =>
            ApplyEffects(newEffects, applicationContext);
        
        /// <summary>
        /// Nothing happens when no default debuff asset exists for the type. Debuffs added here use
        /// the Debuff save context, which PlayerEffects treats differently on removal.
        /// </summary>
        public void AddDefaultDebuff(PawnDebuffType debuffType)
        {
            var debuffTypeResource = AssetManager.I.Assets.GetDefaultDebuffEffect(debuffType);

            if (debuffTypeResource == null)
                return;

            var applicationContext = new EffectApplicationContext
            {
                source = Pawn,
                saveContext = EffectSaveContext.Debuff
            };

            Add(debuffTypeResource, applicationContext);
        }
        
        /// <summary>
        /// Returns a new dictionary over the same lists, so ClearEffects can remove keys from
        /// ActiveEffects while it loops over the copy. Subclasses narrow it to keep some contexts.
        /// </summary>
        protected virtual Dictionary<EffectApplicationContext, List<EffectEntity>> GetClearableEffects() =>
            ActiveEffects.ToDictionary(effect => effect.Key, effect => effect.Value);
        
        private void RemoveEffect(EffectEntity effect)
        {
            // The guard checks only that some active effect shares this entity's record Type, not
            // that this exact entity is active.
            var currentEffectName = effect.Record.Type;
            if (Values.All(entity => entity.Record.Type != currentEffectName)) 
                return;
            
            // Detaching OnFinished means a later finish of this entity no longer calls back into
            // RemoveEffect.
            if (effect.IsTimed)
                effect.OnFinished -= RemoveEffect;
            // Stop runs now, while the list removal and OnEffectRemoved wait for the next
            // OnUpdate.
            effect.Stop(Pawn);
            EffectsToRemove.Add(effect);
        }
        
        private void RemoveEffects(IEnumerable<EffectEntity> effects)
        {
            foreach (var effect in effects)
                RemoveEffect(effect);
        }
        
        private void RemoveEffect(EffectRecord effect)
        {
            var entityActiveSource = GetEffectInContext(effect.Id);

            if (entityActiveSource.IsDefault())
                return;
            
            // Within that context, the first entity with the same Id is the one removed.
            var effectEntity = entityActiveSource.Value.FirstOrDefault(effectEntity => effectEntity.Id == effect.Id);
                        
            RemoveEffect(effectEntity);
        }
        
        private void RemoveEffects(IEnumerable<EffectRecord> effects)
        {
            foreach (var effect in effects)
                RemoveEffect(effect);
        }

        private void ApplyEffect(EffectEntity effect, EffectApplicationContext applicationContext)
        {
            // Effects the pawn refuses are dropped silently, with no event.
            if (!effect.CanBeApplied(Pawn))
                return;

            effect.Source = applicationContext.source;
            
            if (!ActiveEffects.TryGetValue(applicationContext, out var effectEntities))
                ActiveEffects.Add(applicationContext, new List<EffectEntity> { effect });
            else
            {
                // Applying a timed effect again with the same Id in the same context does not
                // stack. The existing entity takes the new source and has its lifetime handled
                // again, and the new entity is discarded without events. Non-timed effects with
                // the same Id are added again as separate entries.
                var currentEffect = effectEntities.FirstOrDefault(entity => entity.Id == effect.Id);

                if (currentEffect != null && currentEffect.IsTimed)
                {
                    currentEffect.Source = applicationContext.source;
                    currentEffect.HandleLifeTime();
                    return;
                }
                    
                effectEntities.Add(effect);
            }
            
            // Listeners hear about the effect before it starts.
            OnEffectAdded?.Invoke(effect, applicationContext);
            
            // Timed effects remove themselves through RemoveEffect when OnFinished fires.
            if (effect.IsTimed)
                effect.OnFinished += RemoveEffect;
            effect.Start(Pawn);
        }
        
        private void ApplyEffects(IEnumerable<EffectEntity> effects, EffectApplicationContext applicationContext)
        {
            foreach (var effect in effects)
                ApplyEffect(effect, applicationContext);
        }
        
        private void ApplyEffects(IEnumerable<EffectRecord> effects, EffectApplicationContext applicationContext)
        {
            foreach (var effect in effects)
                AssetManager.I.Assets.EffectRepository.Get(effect.Id, entity => ApplyEffect(entity, applicationContext));
        }
        
        private void ClearEffects()
        {
            var clearableEffects = GetClearableEffects();

            // Listeners are notified before Stop here, the reverse of the order in RemoveEffect.
            foreach (var (key, value) in clearableEffects)
            {
                foreach (var effect in value)
                {
                    if (effect.IsTimed)
                        effect.OnFinished -= RemoveEffect;
                    OnEffectRemoved?.Invoke(effect, key);
                    effect.Stop(Pawn);
                }
            }

            // Contexts are dropped in one pass after every effect in them has been stopped.
            foreach (var context in clearableEffects.Keys)
                ActiveEffects.Remove(context);
            
            EffectsToRemove.Clear();
        }
        
        /// <summary>
        /// Returns the first context whose list contains an entity with this Id, or a default pair
        /// that callers test with IsDefault.
        /// </summary>
        private KeyValuePair<EffectApplicationContext, List<EffectEntity>> GetEffectInContext(string id)
        {
            foreach (var contextEffects in ActiveEffects)
            {
                if (contextEffects.Value.All(entity => entity.Id != id))
                    continue;
                
                return contextEffects;
            }

            return default;
        }
    }
}
