/*
 * Binds configured animation-event hooks to whichever ability a pawn makes active. Each time the
 * pawn's combat reports a new active ability, the registered entries whose record id matches it
 * are wired to the pawn's animator, their end events are counted, and the ability's reset event is
 * subscribed. The active set is torn down either when every matched entry has fired its end event,
 * or when the ability resets first, which forces the remaining end events. Death or despawn stops
 * listening for new active abilities.
 */
using System.Collections.Generic;
using System.Linq;
using Data.Repositories.AbilityRepository.Entities;
using UnityEngine;

namespace Data.Repositories.AbilityRepository
{
    public sealed class AbilityEventManager
    {
        /// <summary>
        /// Pool of all registered hooks; matching uses the record id, so several entries may belong
        /// to one ability.
        /// </summary>
        private readonly List<AbilityRecordEvents> _events = new();
        private readonly Pawn _pawn;

        /// <summary>
        /// The ability currently wired and the entries matched for it; default when nothing is
        /// active.
        /// </summary>
        private KeyValuePair<IAbilityEntity, List<AbilityRecordEvents>> _activeAbilityEvent;
        /// <summary>
        /// Number of matched entries whose end event has not yet fired; reaching zero ends the
        /// active set.
        /// </summary>
        private int _activeAbilityEventCount;

        public AbilityEventManager(Pawn pawn)
        {
            _pawn = pawn;

            _pawn.Combat.OnActiveAbilityChanged += AddAbilityEventListeners;
            _pawn.OnDeathEvent.AddListener(Reset);
            _pawn.OnDespawn.AddListener(Reset);
        }

        public void Add(IEnumerable<AbilityRecordEvents> events)
        {
            _events.AddRange(events);
        }

        /// <summary>
        /// Removes each given entry once, by equality; entries not in the list are ignored.
        /// </summary>
        public void Remove(IEnumerable<AbilityRecordEvents> events)
        {
            foreach (var recordEvent in events)
            {
                _events.Remove(recordEvent);
            }
        }

        /// <summary>
        /// Adapter so the death event, which passes an attack type, can reach the parameterless
        /// reset.
        /// </summary>
        private void Reset(AttackType attackType)
        {
            Reset();
        }

        private void Reset()
        {
            _pawn.Combat.OnActiveAbilityChanged -= AddAbilityEventListeners;
        }

        private void AddAbilityEventListeners(IAbilityEntity ability)
        {
            // Example: with three registered entries, two of them for ability X, activating X
            // matches two, and the counter becomes 2.
            var eventsToAdd = _events.Where(abilityEvent => abilityEvent.AbilityRecord.Id == ability.Id).ToList();

            // An ability with no matching entry leaves the current active state untouched.
            if (!eventsToAdd.Any())
            {
                return;
            }

            ability.OnAbilityReset += RemoveAbilityEventListeners;

            foreach (var eventToAdd in eventsToAdd)
            {
                eventToAdd.AddListeners(_pawn);
                eventToAdd.OnEnded.AddListener(ActiveAbilityEventEnded);
            }

            // Overwrites any previous count, so a newly matched ability replaces the previous
            // tracking.
            _activeAbilityEventCount = eventsToAdd.Count;

            _activeAbilityEvent = new KeyValuePair<IAbilityEntity, List<AbilityRecordEvents>>(ability, eventsToAdd);
        }

        private void RemoveAbilityEventListeners()
        {
            foreach (var eventToRemove in _activeAbilityEvent.Value)
            {
                // The counting listener is detached before the forced invoke below, so forcing the
                // end does not also drive the counter.
                eventToRemove.OnEnded.RemoveListener(ActiveAbilityEventEnded);

                // While the application is quitting, the end events are not forced.
                if (!GameManager.QuittingApplication)
                {
                    eventToRemove.OnEnded.Invoke();
                }
            }

            ActiveAbilityEnded();
        }

        private void ActiveAbilityEventEnded()
        {
            _activeAbilityEventCount--;

            // With two entries, the first end event leaves 1 and returns; the second reaches 0 and
            // tears the set down.
            if (_activeAbilityEventCount != 0)
            {
                return;
            }

            foreach (var eventToRemove in _activeAbilityEvent.Value)
            {
                eventToRemove.OnEnded.RemoveListener(ActiveAbilityEventEnded);
            }

            ActiveAbilityEnded();
        }

        private void ActiveAbilityEnded()
        {
            // Unhooks the reset handler and clears the active pair, so later resets do not act on
            // stale entries.
            _activeAbilityEvent.Key.OnAbilityReset -= RemoveAbilityEventListeners;
            _activeAbilityEvent = default;
        }
    }
}
