/*
 * Standard ability that plays an animation and starts its damage zones at once. It then waits
 * either for a set number of "IdleCycle" animator events or, when the record asks for none, for
 * the "AbilityEnded" event. An NPC caster is locked during the ability and returned to idle once
 * any stun has passed. The end event also adds the record's end-of-ability effects.
 */
using System.Collections;
using System.Collections.Generic;
using Data.Repositories.AbilityRepository.Abilities;
using Data.Repositories.EffectRepository.Effects.Entities;
using Pawns.Behaviours;
using UnityEngine;

namespace Data.Repositories.AbilityRepository.Entities
{
    public class DefaultAbilityEntity : AbilityEntity
    {
        private readonly List<EffectEntity> _abilityEndedEffects;
        
        private DefaultAbilityRecord Record { get; }
        private int _cycles;

        public DefaultAbilityEntity(DefaultAbilityRecord record) : base(record)
        {
            Record = record;

            _abilityEndedEffects = LoadEffects(Record.EffectsOnAbilityEnd);
        }

        protected override IEnumerator Before()
        {
            if (Caster is NPC npc)
            {
                npc.SetBehaviour(new LockedBehaviour(), false);
            }

            Caster.Actions.FinishCurrentAction();
            // Reset before the base Before registers the animator events that increment it.
            _cycles = 0;

            yield return base.Before();
        }

        public override IEnumerator Execute()
        {
            yield return Before();
            
            StartDamageZones();
            
            yield return HandleIdleCycles();

            yield return After();

            yield return Finally();
        }

        protected override IEnumerator After()
        {
            // With idle cycles configured, After does not wait here; base Finally still waits for
            // the end event.
            if (Record.IdleCycles == 0)
            {
                yield return new WaitUntil(() => HasAbilityEnded);
            }

            yield return base.After();
        }
        
        protected override IEnumerator Finally()
        {
            yield return base.Finally();
            
            yield return new WaitUntil(() => !Caster.Effects.Has("StunnedEffectRecord"));

            if (Caster is NPC npc)
            {
                npc.SetBehaviour(new IdleBehaviour(0.5f, true), false);
            }
        }

        protected override void AddCustomEvents()
        {
            Caster.Skin.AnimatorEventHandler.AddCustomEvent("IdleCycle", () => { _cycles++; });
            // Registers "AbilityEnded" itself instead of calling the base method, adding the end
            // effects before setting the flag.
            Caster.Skin.AnimatorEventHandler.AddCustomEvent("AbilityEnded", () =>
            {
                Caster.Effects.Add(_abilityEndedEffects, default);
                HasAbilityEnded = true;
            });
        }

        protected override void RemoveCustomEvents()
        {
            Caster.Skin.AnimatorEventHandler.RemoveCustomEvent("IdleCycle");
            // The base removal covers the "AbilityEnded" event registered above.
            base.RemoveCustomEvents();
        }
        
        private IEnumerator HandleIdleCycles()
        {
            if (Record.IdleCycles == 0)
            {
                yield break;
            }

            // Example: with IdleCycles 3, the wait ends after the third "IdleCycle" animator
            // event.
            while (_cycles < Record.IdleCycles)
            {
                yield return null;
            }
        }
    }
}
