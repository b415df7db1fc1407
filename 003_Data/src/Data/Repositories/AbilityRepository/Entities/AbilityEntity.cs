/*
 * Base for runtime abilities built from a record and run as a coroutine pipeline. The subclasses
 * shown implement Execute by chaining Before, their own work, After and Finally. Before sets the
 * animator's ability integer, registers the "AbilityEnded" animator event, applies instant
 * modifiers and effects, sets up damage zones and spawns VFX. Finally waits for the end event,
 * removes what Before added and starts the cooldown. Reset tears everything down out of band and
 * raises OnAbilityReset, which listeners use to drop their own hooks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data.Repositories.AbilityRepository.Abilities;
using Data.Repositories.AbilityRepository.Abilities.DamageZone;
using Data.Repositories.EffectRepository.Effects.Entities;
using Data.Repositories.EffectRepository.Effects.Records;
using Managers.Effect;
using Pawns.Attributes;
using Pawns.Behaviours;
using UnityEngine;

namespace Data.Repositories.AbilityRepository.Entities
{
    public abstract class AbilityEntity : IAbilityEntity
    {
        /// <summary>
        /// Set by the animator's end event or by subclasses; Finally blocks until it is true.
        /// </summary>
        protected bool HasAbilityEnded;
        /// <summary>
        /// Bitwise union of the attackable and interactable layers, used by subclasses for overlap
        /// queries.
        /// </summary>
        protected readonly int AttackLayerMask;

        private readonly List<DamageZoneEntity> _damageZoneEntities = new();
        /// <summary>
        /// Filled through repository callbacks, so an entry appears only once its effect has
        /// loaded.
        /// </summary>
        private readonly List<EffectEntity> _instantEffects;

        private AbilityRecord Record { get; }
        /// <summary>
        /// Seconds remaining; Update keeps subtracting, so it can go negative, and any value at or
        /// below zero counts as cooled down.
        /// </summary>
        private float CurrentCooldown { get; set; }
        public AbilityModifiers Modifiers { get; } = new();

        protected readonly List<GameObject> HitMarkers = new();

        public string Id => Record.Id;

        public Pawn Caster { get; set; }

        /// <summary>
        /// Record cooldown plus the additive modifier, for example 5 + (-2) = 3.
        /// </summary>
        public int Cooldown => Record.Cooldown + Modifiers.Cooldown;
        public int Priority => Record.Priority;

        public event Action OnAbilityReset;

        protected AbilityEntity(AbilityRecord record)
        {
            Record = record;

            foreach (var zoneRecord in Record.DamageZones)
            {
                // Every zone receives the same modifier object from Modifiers.
                var damageZone = new DamageZoneEntity(zoneRecord, Modifiers.DamageZones);
                _damageZoneEntities.Add(damageZone);
            }

            _instantEffects = LoadEffects(Record.InstantEffects);

            AttackLayerMask = (int)AssetManager.I.Assets.Layers.attackable |
                              (int)AssetManager.I.Assets.Layers.interactable;
        }

        public virtual void Reset()
        {
            _damageZoneEntities.ForEach(zone => { zone.Reset(); });

            // A locked NPC caster is switched to an idle behaviour; other casters keep their
            // behaviour.
            if (Caster is NPC { Locked: true } npc)
            {
                npc.SetBehaviour(new IdleBehaviour(0, true), false);
            }

            // Modifiers are keyed by the ability id, so this removes both lists that Before added.
            Caster.Attributes.RemoveAll(Id);
            Caster.Effects.Remove(_instantEffects);

            // Without a skin there is no animator handler to unregister from.
            if (Caster.Skin != null)
            {
                RemoveCustomEvents();
            }

            ClearHitMarkers();
            // Raised last, after the caster has been cleaned up.
            OnAbilityReset?.Invoke();
        }

        public void Update(float deltaTime)
        {
            CurrentCooldown -= deltaTime;
        }

        public virtual bool Available()
        {
            var isCooledDown = CurrentCooldown <= 0;
            // Usable when cooled down and either no tool is required or the equipped tool's type
            // is in the required list; with a requirement and no tool, it is unavailable.
            return (!Record.RequiredTool.Any() ||
                    Caster.Inventory.Tool && Record.RequiredTool.Contains(Caster.Inventory.Tool.ToolData.Type)) &&
                   isCooledDown;
        }

        protected virtual IEnumerator Before()
        {
            HasAbilityEnded = false;

            Caster.Skin.Animator.SetInteger(AnimHash.Ability, Record.AnimationId);

            AddCustomEvents();

            // Both modifier lists go under the same key, so a single RemoveAll undoes them.
            Caster.Attributes.Add(Id, Record.InstantModifiers);
            Caster.Attributes.Add(Id, Modifiers.InstantModifiers);

            Caster.Effects.Add(_instantEffects, default);

            SetupDamageZones();

            if (Record.Vfx.Any())
            {
                EffectManager.Spawn(new EffectBuilder(Record.Vfx.ToArray(),
                    new EffectSettings(Caster.Skin.CenterPoint.position, Caster.Skin.CenterPoint.rotation)));
            }

            yield return null;
        }

        public virtual IEnumerator Execute()
        {
            StartDamageZones();

            yield return null;
        }

        protected virtual IEnumerator After()
        {
            Caster.Skin.Animator.SetInteger(AnimHash.Ability, 0);

            yield return null;
        }

        protected virtual IEnumerator Finally()
        {
            // Blocks until the end event or a subclass sets the flag; if neither happens, the
            // cleanup and the cooldown never run.
            yield return new WaitUntil(() => HasAbilityEnded);

            Caster.Attributes.RemoveAll(Id);
            Caster.Effects.Remove(_instantEffects);
            RemoveCustomEvents();

            // The cooldown starts only after cleanup, using the value at that moment, modifiers
            // included.
            CurrentCooldown = Cooldown;
        }

        protected virtual void AddCustomEvents()
        {
            Caster.Skin.AnimatorEventHandler.AddCustomEvent("AbilityEnded", () => { HasAbilityEnded = true; });
        }

        protected virtual void RemoveCustomEvents()
        {
            Caster.Skin.AnimatorEventHandler.RemoveCustomEvent("AbilityEnded");
        }

        protected List<EffectEntity> LoadEffects(IEnumerable<EffectRecord> records)
        {
            var effects = new List<EffectEntity>();

            foreach (var record in records)
            {
                // If the repository loads asynchronously, the returned list fills in later.
                AssetManager.I.Assets.EffectRepository.Get(record.Id, effects.Add);
            }

            return effects;
        }

        protected void ClearHitMarkers()
        {
            foreach (var marker in HitMarkers)
            {
                // Markers are returned to the pool under the record's marker prefab.
                PoolManager.Return(Record.HitMarker, marker);
            }

            HitMarkers.Clear();
        }

        protected void SetupDamageZones()
        {
            _damageZoneEntities.ForEach(zone => zone.Setup(Caster));
        }

        protected void StartDamageZones()
        {
            _damageZoneEntities.ForEach(zone => zone.Start());
        }

        protected static Transform FindPlayerInAggroRange(NPC npc)
        {
            // At most 8 player colliders are considered per query.
            var hits = new Collider[8];
            var hitCount = Physics.OverlapSphereNonAlloc(
                npc.Skin.CenterPoint.position,
                npc.Data.AggroRange,
                hits,
                AssetManager.I.Assets.Layers.player);

            for (var i = 0; i < hitCount; ++i)
            {
                var collider = hits[i].GetComponent<Collider>();
                if (collider == null)
                {
                    continue;
                }

                var player = collider.GetComponent<Player>();
                if (player == null || player.Skin == null)
                {
                    continue;
                }

                // Returns the first player in the query results that has a skin.
                return player.Skin.transform;
            }

            return null;
        }
    }
}
