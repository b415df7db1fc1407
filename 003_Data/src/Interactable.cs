/*
 * Shows and hides an interaction prompt by scaling its pivot, and switches an indicator between
 * active and inactive scales. While the prompt is active it also enlarges a sphere or capsule
 * trigger collider. Visibility and activation each run under their own process handle, so a new
 * transition stops the previous one. Initialize must be called first, because it fetches the
 * process manager and records the collider radii. When the object is inactive, each transition
 * jumps straight to the last key of its curve instead of animating.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using Rennotra.ProcessManagement;

public class Interactable : MonoBehaviour
{
    [Space] 
    [SerializeField] Transform pivot;
    [SerializeField] Transform indicator;
    [SerializeField] Collider collider;
    
    [Space]
    [SerializeField] Optional<ParticleSystem> activeEffect;

    [Space]
    [SerializeField] AnimationCurve showCurve;
    [SerializeField] AnimationCurve hideCurve;
    [Space]
    [SerializeField] AnimationCurve activationCurve;
    [SerializeField] AnimationCurve deactivationCurve;

    [SerializeField] bool scaleInteractColliderOnEnter = true;

    /// <summary>
    /// _active and _visible make repeated Show, Hide, Activate and Deactivate calls do nothing, and
    /// _effectActive does the same for the particle effect.
    /// </summary>
    bool _active;
    bool _visible;
    bool _effectActive;
    float _activeColliderSize;
    float _inactiveColliderSize;

    readonly ProcessHandle _visibilityProcess = new ProcessHandle("Interactable/Visibility");
    readonly ProcessHandle _activationProcess = new ProcessHandle("Interactable/Activation");
    ProcessManager _processManager;
    Coroutine _showRoutine;

    public Transform Indicator
    {
        get => indicator;
    }

    void Awake()
    {
        // Show can run before Awake, and this check stops Awake from collapsing a pivot that is
        // already visible.
        if (_visible) return;
        pivot.localScale = Vector3.zero;
    }

    private void OnDisable()
    {
        // Before Initialize there is no process manager, and so there is nothing to stop.
        if (_processManager == null) return;
        _processManager.Kill(_visibilityProcess);
        _processManager.Kill(_activationProcess);
    }

    public void Initialize()
    {
        _processManager = AssetManager.I.ProcessManager;

        if (!scaleInteractColliderOnEnter) return;

        // Colliders that are neither spheres nor capsules keep the previous value, which is 0 by
        // default, and SetColliderSize ignores them.
        _inactiveColliderSize = collider switch
        {
            SphereCollider sphereCollider => sphereCollider.radius,
            CapsuleCollider capsuleCollider => capsuleCollider.radius,
            _ => _inactiveColliderSize
        };
        // For example, a radius of 1 gives an active radius of 1.5.
        _activeColliderSize = collider switch
        {
            SphereCollider sphereCollider => sphereCollider.radius + 0.5f,
            CapsuleCollider capsuleCollider => capsuleCollider.radius + 0.5f,
            _ => _activeColliderSize
        };
        
        SetColliderSize(_inactiveColliderSize);
    }

    void SetColliderSize(float radius)
    {
        switch (collider)
        {
            case SphereCollider sphere:
                sphere.radius = radius;
                break;
            case CapsuleCollider capsule:
                capsule.radius = radius;
                break;
        }
    }

    public void Show(bool enable = false)
    {
        if (_visible) return;

        _visible = true;

        // Stops a hide transition that is still running, so it cannot shrink the pivot after the
        // show starts.
        if (_processManager != null)
            _processManager.Kill(_visibilityProcess);

        // Enabling first allows the activeInHierarchy check below to pass, so the show can
        // animate.
        if (enable)
            Enable();

        collider.enabled = true;

        // A shown prompt always starts with the smaller, inactive radius.
        if (scaleInteractColliderOnEnter)
            SetColliderSize(_inactiveColliderSize);

        if (gameObject.activeInHierarchy)
        {
            _showRoutine = StartCoroutine(ShowDelayed());
        }
        else
        {
            // The object is inactive, so no coroutine can run, and the pivot jumps to the scale
            // the show curve would end at.
            float f = showCurve.keys[showCurve.length - 1].value;
            pivot.localScale = new Vector3(f, f, f);
        }
    }

    public void Hide(bool disable = false)
    {
        if (!_visible) return;

        _visible = false;
        collider.enabled = false;

        // Cancels a delayed show that has not finished, so it cannot scale the pivot back up after
        // this hide.
        if (_showRoutine != null)
        {
            StopCoroutine(_showRoutine);
            _showRoutine = null;
        }

        if (disable)
        {
            // With disable set, the GameObject is turned off only after the hide transition has
            // finished.
            if (gameObject.activeInHierarchy)
                _processManager.Run(_visibilityProcess,
                    new TransitionLocalScale(pivot, hideCurve, null, type: CustomTransition.Type.Linear).GetTransition(),
                    Disable);
            else
            {
                _processManager.Kill(_visibilityProcess);
                Disable();
            }
        }
        else
        {
            if (gameObject.activeInHierarchy)
                _processManager.Run(_visibilityProcess,
                    new TransitionLocalScale(pivot, hideCurve, null, type: CustomTransition.Type.Linear)
                        .GetTransition());
            else
            {
                _processManager.Kill(_visibilityProcess);
                float f = hideCurve.keys[hideCurve.length - 1].value;
                pivot.localScale = new Vector3(f, f, f);
            }
        }
    }

    public void Activate()
    {
        if (_active) return;

        _active = true;

        // The trigger grows by 0.5 while the prompt is active.
        if (scaleInteractColliderOnEnter)
            SetColliderSize(_activeColliderSize);

        if (gameObject.activeInHierarchy)
        {
            _processManager.Run(_activationProcess,
                new TransitionLocalScale(indicator, activationCurve, null, type: CustomTransition.Type.Linear)
                    .GetTransition(true));
        }
        else
        {
            _processManager.Kill(_activationProcess);
            float f = activationCurve.keys[activationCurve.length - 1].value;
            indicator.localScale = new Vector3(f, f, f);
        }
    }

    public void Deactivate()
    {
        if (!_active) return;

        _active = false;

        if (scaleInteractColliderOnEnter)
            SetColliderSize(_inactiveColliderSize);

        // Deactivating also stops the interaction particle effect.
        ActivateInteractionEffect(false);

        if (gameObject.activeInHierarchy)
        {
            _processManager.Run(_activationProcess,
                new TransitionLocalScale(indicator, deactivationCurve, null, type: CustomTransition.Type.Linear)
                    .GetTransition(true));
        }
        else
        {
            _processManager.Kill(_activationProcess);
            float f = deactivationCurve.keys[deactivationCurve.length - 1].value;
            indicator.localScale = new Vector3(f, f, f);
        }
    }

    public void ActivateInteractionEffect(bool activate)
    {
        if (!activeEffect.Enabled) return;

        // Tracks the effect's state, so that Play or Stop is only called when it actually changes.
        if (_effectActive == activate) return;

        _effectActive = activate;

        if (activate)
        {
            activeEffect.Value.Play();
        }
        else
        {
            activeEffect.Value.Stop();
        }
    }

    public void Enable() => gameObject.TrySetActive(true);

    public void Disable() => gameObject.TrySetActive(false);

    /// <summary>
    /// Waits half a second before scaling in. This coroutine is not tracked by the process manager;
    /// Hide stops it directly.
    /// </summary>
    IEnumerator ShowDelayed()
    {
        yield return new WaitForSeconds(.5f);
        yield return new TransitionLocalScale(pivot, showCurve, null, type: CustomTransition.Type.Linear).GetTransition();
    }
}
