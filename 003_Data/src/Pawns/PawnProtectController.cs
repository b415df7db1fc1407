/*
 * Keeps a list of protected pawns and a list of protectors, and switches the pawns' invincibility
 * and shield together. Protectors come from components on the configured objects, or register
 * themselves on their first start signal. Any start sets protecting to true; a stop removes that
 * protector, and protection stays on while any protector is still listed. After each change,
 * RefreshProtectees copies the current flag onto every listed pawn. Pawns are added by a coroutine
 * that waits for them to finish initializing, and removing the last one raises OnEmptyProtectees.
 */
using System;
using System.Collections;
using Managers;
using UnityEngine;
using UnityEngine.Events;

namespace Pawns
{
    /// <summary>
    /// Holds three callbacks that are set once in the constructor; the readonly fields can't be
    /// reassigned afterwards.
    /// </summary>
    public readonly struct PawnCallbacks
    {
        public readonly UnityAction<AttackType> OnDeath;
        public readonly UnityAction OnDespawn;
        public readonly Action OnDestroy;

        public PawnCallbacks(UnityAction<AttackType> onDeath, UnityAction onDespawn, Action onDestroy)
        {
            OnDeath = onDeath;
            OnDespawn = onDespawn;
            OnDestroy = onDestroy;
        }
    }
    
    public class PawnProtectController : MonoBehaviour
    {
        #region Fields
        
        /// <summary>
        /// SetupProtectorObjects registers only the entries that carry an IPawnProtector component
        /// and skips the rest.
        /// </summary>
        [SerializeField] private GameObject[] protectorObjects;
        
        /// <summary>
        /// Serialized, so it can start true from the inspector, but it is overwritten whenever a
        /// protector starts or stops.
        /// </summary>
        [SerializeField]
        private bool protecting;
        
        #endregion

        #region Events
        
        public UnityEvent OnAddedProtectee { get; } = new UnityEvent();
        public UnityEvent OnEmptyProtectees { get; } = new UnityEvent();
        #endregion

        #region Properties

        public bool Protecting => protecting;
        
        public bool HasActiveProtectees => !_activeProtectees.IsNullOrEmpty();
        
        #endregion
        
        #region Varables
        
        /// <summary>
        /// Holds the protectors that have not stopped, so protecting is true while this list has at
        /// least one entry.
        /// </summary>
        private readonly System.Collections.Generic.List<Interfaces.IPawnProtector> _activeProtectors = new System.Collections.Generic.List<Interfaces.IPawnProtector>();
        private readonly System.Collections.Generic.List<Pawn> _activeProtectees = new System.Collections.Generic.List<Pawn>();
        #endregion
        #region Methods

        /// <summary>
        /// Must run before configured protectors can report: each registration subscribes to the
        /// protector's events and then initializes it with this controller.
        /// </summary>
        public void SetupProtectorObjects()
        {
            if(protectorObjects.IsNullOrEmpty()) return;

            for (int i = 0; i < protectorObjects.Length; i++)
            {
                protectorObjects[i].TryGetComponent(out Interfaces.IPawnProtector protector);

                if (protector != null)
                {
                    AddProtector(protector);
                }
            }
        }

        public void AddProtectee(Pawn pawn)
        {
            if(_activeProtectees.Contains(pawn)) return;
            // The coroutine runs on the process manager's component, so its lifetime follows that
            // object and not this one.
            AssetManager.I.ProcessManager.StartCoroutine(ProcessAddingProtectee());

            IEnumerator ProcessAddingProtectee()
            {
                // The pawn is listed, linked and refreshed only once its Initialized flag is true.
                yield return new WaitUntil(() => pawn.Initialized);
                _activeProtectees.Add(pawn);
                pawn.ProtectController = this;
                OnAddedProtectee.Invoke();
                // A pawn added while protection is on becomes invincible and shielded here right
                // away.
                RefreshProtectees();
            }
        }
        
        public void RemoveProtectee(Pawn pawn)
        {
            if(_activeProtectees.Contains(pawn) == false) return;
            _activeProtectees.Remove(pawn);
            // The entry leaves the list either way, but state and shield are changed only for a
            // non-null pawn.
            if (pawn != null)
            {
                pawn.State.Invincible = false;
                pawn.Skin.DisableProtectionShield();
                // The link is cleared only when it points to this controller, so a pawn that
                // another controller has claimed keeps that link.
                if (pawn.ProtectController == this) pawn.ProtectController = null;
            }
            if(HasActiveProtectees == false)
                OnEmptyProtectees.Invoke();
            // The removed pawn loses its invincibility and shield when it leaves the list.
            RefreshProtectees();
        }

        /// <summary>
        /// Each non-null protectee gets Invincible equal to protecting, and its shield is turned on
        /// or off to match.
        /// </summary>
        private void RefreshProtectees()
        {
            for (int i = 0; i < _activeProtectees.Count; i++)
            {
                if (_activeProtectees[i] == null) continue;
                _activeProtectees[i].State.Invincible = protecting;
                if (protecting)
                {
                    _activeProtectees[i].Skin.EnableProtectionShield();
                }
                else
                {
                    _activeProtectees[i].Skin.DisableProtectionShield();
                }
            }
        }

        public void AddProtector(Interfaces.IPawnProtector protector)
        {
            if (_activeProtectors.Contains(protector)) return;

            _activeProtectors.Add(protector);
            // The listeners are attached before InitializeProtector, so a start signal raised
            // during initialization already reaches this controller.
            protector.OnStartProtect.AddListener(OnProtectorStartProtect);
            protector.OnStopProtect.AddListener(OnProtectorStopProtect);
            
            protector.InitializeProtector(this);
        }
        
        /// <summary>
        /// A start from a protector that isn't listed registers it first. This happens after a
        /// stop, because stopping removes the protector from the list but leaves its listeners
        /// attached.
        /// </summary>
        private void OnProtectorStartProtect(Interfaces.IPawnProtector protector)
        {
            if (_activeProtectors.Contains(protector) == false)
            {
                AddProtector(protector);
            }
            
            protecting = true;
            RefreshProtectees();
        }
        
        private void OnProtectorStopProtect(Interfaces.IPawnProtector protector)
        {
            if (_activeProtectors.Contains(protector) == false) return;
            _activeProtectors.Remove(protector);
            // With two protectors, the first stop leaves a count of 1, so protection stays on. The
            // second stop leaves 0, which turns protection off and removes the shields.
            protecting = _activeProtectors.Count > 0;
            
            RefreshProtectees();
        }

        #endregion
    }
    
    /// <summary>
    /// Serialized settings. The controller and the protect type can only be read through
    /// properties, while Enabled can be written directly.
    /// </summary>
    [Serializable]
    public struct PawnProtectSettings
    {
        #region Fields
        
        [SerializeField] 
        private PawnProtectController protectController;

        [SerializeField]
        private ProtectType spawnedPawnProtectType;
        
        public bool Enabled;
        
        #endregion
        #region Properties

        public PawnProtectController Controller => protectController;

        public ProtectType Type => spawnedPawnProtectType;
        
        #endregion
    }
}
