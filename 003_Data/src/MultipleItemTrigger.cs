/*
 * Extends GenericTrigger so the enter fires only once a set number of distinct colliders are
 * inside, and the exit only when that count drops below the number. Each counted collider is
 * stored in _enteredColliders. While any are stored, a coroutine running on LevelManager checks
 * them every frame for colliders that were destroyed or deactivated, since those send no exit, and
 * treats them as having left.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class MultipleItemTrigger : GenericTrigger
{
    /// <summary>
    /// Distinct colliders inside; _enteredCount follows its length and is clamped at zero.
    /// </summary>
    private readonly List<Collider> _enteredColliders = new List<Collider>();
    [SerializeField] private int amountToActivate = 2;

    private int _enteredCount;

    private Coroutine _disabledCheckCoroutine;

    /// <summary>
    /// Restarts the checking coroutine on enable; it does nothing unless colliders are still
    /// stored.
    /// </summary>
    private void OnEnable() => StartCheckDisabled();

    protected override void OnDisable()
    {
        base.OnDisable();
        StopCheckDisabled();
    }

    protected override void OnEnter(Collider other, Pawn pawn = null)
    {
        // Pre-checks
        if (GameObjectExt.LayerMaskContainsLayer(AssetManager.I.Assets.Layers.billboard, other.gameObject.layer))
            return;

        // Pawn-type and state filters run only in base.OnEnter, after counting, so any routed
        // collider counts toward the threshold.
        if (CompatibleCollidersOnly && !CompatibleColliders.Contains(other))
            return;

        if (_enteredColliders.Contains(other))
            return;

        // Add collider
        _enteredColliders.Add(other);
        // Example: with amountToActivate 2, the first collider raises the count to 1 and stops
        // below; the second makes it 2 and reaches base.OnEnter.
        _enteredCount++;
        // Restarts checking so a collider that disappears without an exit is still caught.
        StartCheckDisabled();

        // Check if precondition is met
        if (_enteredCount < amountToActivate)
        {
            return;
        }

        // Allow
        base.OnEnter(other, pawn);
    }

    protected override void OnExit(Collider other, Pawn pawn = null)
    {
        // Pre-checks
        if (GameObjectExt.LayerMaskContainsLayer(AssetManager.I.Assets.Layers.billboard, other.gameObject.layer))
            return;

        if (CompatibleCollidersOnly && !CompatibleColliders.Contains(other))
            return;

        if (!_enteredColliders.Contains(other))
            return;

        // Remove collider
        _enteredColliders.Remove(other);
        _enteredCount--;
        _enteredCount = Mathf.Max(0, _enteredCount);
        // Checking stops only once no colliders remain.
        StopCheckDisabled();

        // Check if precondition was not met
        if (_enteredCount >= amountToActivate || !hasEntered)
        {
            // Example: with amountToActivate 2 and three inside, one leaving gives 2 and no exit;
            // a second leaving gives 1 and exits if the enter had fired.
            return;
        }

        // Allow
        base.OnExit(other, pawn);
    }

    private void StartCheckDisabled()
    {
        // The coroutine runs on LevelManager, so nothing starts when no LevelManager exists.
        if (!LevelManager.I)
            return;

        if (_enteredColliders.Count > 0)
        {
            // Any earlier run is stopped so only one check loop is active.
            if (_disabledCheckCoroutine != null)
                LevelManager.I.StopCoroutine(_disabledCheckCoroutine);

            _disabledCheckCoroutine = LevelManager.I.StartCoroutine(CheckDisableSequence());
        }
    }

    private void StopCheckDisabled()
    {
        if (!LevelManager.I)
            return;

        if (_enteredColliders.Count <= 0 && _disabledCheckCoroutine != null)
        {
            LevelManager.I.StopCoroutine(_disabledCheckCoroutine);
        }
    }   

    /// <summary>
    /// Loops once per frame until stopped.
    /// </summary>
    private IEnumerator CheckDisableSequence()
    {
        do
        {
            for (var i = 0; i < _enteredColliders.Count; i++)
            {
                if (_enteredColliders[i] == null)
                {
                    // A destroyed collider sends no exit and can't be read, so it is dropped here
                    // and the exit runs without it.
                    _enteredColliders.RemoveAt(i);
                    _enteredCount = Mathf.Max(0, _enteredCount - 1);
                    // Same threshold and once-only tests as OnExit, followed by the same state
                    // change base.OnExit makes.
                    if (_enteredCount < amountToActivate && hasEntered && !(exitOnlyOnce && _hadExited))
                    {
                        hasExited = _hadExited = true;
                        hasEntered = false;
                        if (onExitDelay.Enabled) ExitWithDelay(null);
                        else Exit(null);
                    }

                    // Steps back so the element that shifted into slot i is checked too.
                    i--;
                    continue;
                }

                // Check if gameobject the object is attached to is disabled
                if (!_enteredColliders[i].gameObject.activeInHierarchy)
                {
                    // OnExit removes this collider from the list, which is why the index steps
                    // back.
                    OnExit(_enteredColliders[i]);

                    // Step back after removal
                    i--;
                    continue;
                }
            }

            yield return null;
        }
        while (true);
    }
}
