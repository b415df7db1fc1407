/*
 * Serializable pairing of an ability record with start and end UnityEvents, driven by animator
 * events on the casting pawn. AddListeners makes the animator's "AbilityStarted" and
 * "AbilityEnded" events invoke these UnityEvents. The next end invocation then calls
 * RemoveListeners, which unregisters both events and forgets the caster.
 */
using System;
using Data.Repositories.AbilityRepository.Abilities;
using UnityEngine;
using UnityEngine.Events;

namespace Data.Repositories.AbilityRepository
{
    [Serializable]
    public sealed class AbilityRecordEvents
    {
        [field: SerializeField] public AbilityRecord AbilityRecord { get; private set; }

        [field: SerializeField] public UnityEvent OnStarted { get; private set; }
        [field: SerializeField] public UnityEvent OnEnded { get; private set; }

        private Pawn _caster;

        public void AddListeners(Pawn pawn)
        {
            _caster = pawn;

            _caster.Skin.AnimatorEventHandler.AddCustomEvent("AbilityStarted", OnStarted.Invoke);
            _caster.Skin.AnimatorEventHandler.AddCustomEvent("AbilityEnded", OnEnded.Invoke);

            // Self-removing hook: the first end after each AddListeners call unregisters the
            // animator events.
            OnEnded.AddListener(RemoveListeners);
        }

        public void RemoveListeners()
        {
            _caster.Skin.AnimatorEventHandler.RemoveCustomEvent("AbilityStarted");
            _caster.Skin.AnimatorEventHandler.RemoveCustomEvent("AbilityEnded");

            OnEnded.RemoveListener(RemoveListeners);

            // Cleared so the entry holds no pawn until the next AddListeners call.
            _caster = null;
        }
    }
}
