/*
 * Interactive hub for player pawns. Entering its range switches it into a ready state, standing
 * within one unit activates it, and Exit deactivates it. The ready state either swaps between two
 * colliders or, with scaling on, keeps the active collider on and changes its radius between
 * cached sizes. An optional billboard is turned each late update to match the player camera, and
 * the animator's Ready and Active flags mirror the two states.
 */
using System.Collections;
using Rennotra.ProcessManagement;
using UnityEngine;

public class CharacterHub : LevelElement, 
    ILateUpdate,
    IExecutableElement,
    Interfaces.IInteractable
{
    [Space]
    [SerializeField] private Optional<CharacterHubUI> ui;
    [SerializeField] private Optional<Transform> billboard;
    [SerializeField] private Optional<GameObject> interactable;

    [SerializeField] private Collider interactionInactiveCollider;
    [SerializeField] private Collider interactionActiveCollider;
    [Space]
    [SerializeField] private bool scaleInteractColliderOnEnter = true;

    [Space]
    [SerializeField] private Animator animator;
    [SerializeField] private AnimatorEventHandler animatorEventHandler;
    
    private Pawn pawn;
    
    private bool forced;
    private bool interactionStateEnabled;

    public bool Activated { get; set; }

    private PlayerCameraController _playerCameraController;

    private float _activeColliderSize;
    private float _inactiveColliderSize;

    public override void Initialize(Level level, System.Action onInitialized = null)
    {
        _playerCameraController = level.MainPlayer.CameraController;
        
        if (billboard.Enabled) billboard.Value.gameObject.SetActive(true);
        if (ui.Enabled) ui.Value.Initialize(this);

        // In scaling mode the active collider stays enabled and only its radius changes; otherwise
        // the inactive collider starts enabled and the active one disabled.
        if (scaleInteractColliderOnEnter) CacheInteractColliderSizes();
        else
        {
            interactionInactiveCollider.enabled = true;
            interactionActiveCollider.enabled = false;
        }
        
        base.Initialize(level, onInitialized);
    }
    
    public void OnLateUpdate(float deltaTime, bool force)
    {
        if (billboard.Enabled)
            billboard.Value.rotation = _playerCameraController.Rotation;
    }

    public void Activate(Pawn pawn)
    {
        // Activated is cleared only by Exit, so further activations before that are ignored.
        if (Activated)
            return;
        
        Activated = true;

        StartCoroutine(ShowUI());
    }
    
    public void Exit()
    {
        if (!Activated)
            return;
        
        Activated = false;
        
        if (animator)
        {
            animator.SetBool(AnimHash.Active, false);
        }
    }
    
    public void OnInteractionEnter(Pawn pawn)
    {
        if (pawn.Gang != Gang.Player)
            return;
        
        if (!interactable.Enabled) return;
        
        ToggleInteractionState(true);
    }

    public void OnInteractionStay(Pawn pawn)
    {
        if (pawn.Gang != Gang.Player)
            return;
        
        // This is a squared distance, so a value below 1 means within 1 unit and a value below 4
        // means within 2 units.
        var distance = (transform.position - pawn.transform.position).sqrMagnitude;
        // After an activation, forced stays set while the pawn is within 2 units. Moving farther
        // clears it, and the next approach within 1 unit calls Activate again, which does nothing
        // until Exit has run.
        if (forced)
        {
            forced = distance < 4;
            return;
        }

        if (distance < 1)
        {
            Activate(pawn);
            forced = true;
        }
    }
    
    public void OnInteractionExit(Pawn pawn)
    {
        if (pawn.Gang != Gang.Player)
            return;
        
        ToggleInteractionState(false);
    }

    private void ToggleInteractionState(bool enable, bool force = false)
    {
        // A repeated request for the same state is skipped unless forced.
        if (interactionStateEnabled == enable && !force) return;
        
        interactionStateEnabled = enable;
        
        if (ui.Enabled) ui.Value.ToggleButtons(enable);
        if (animator)
        {
            animator.SetBool(AnimHash.Ready, enable);
        }
        
        if (scaleInteractColliderOnEnter)
        {
            SetColliderSize(enable ? _activeColliderSize : _inactiveColliderSize);
        }
        else
        {
            interactionInactiveCollider.enabled = !enable;
            interactionActiveCollider.enabled = enable;
        }
    }

    private void CacheInteractColliderSizes()
    {
        interactionActiveCollider.enabled = true;
        interactionInactiveCollider.enabled = false;
        
        // Reads the radius of a sphere or capsule collider; any other collider type keeps the
        // previously cached value, which starts at zero.
        _inactiveColliderSize = interactionInactiveCollider is SphereCollider sphereInactive ? sphereInactive.radius :
            interactionInactiveCollider is CapsuleCollider capsuleInactive ? capsuleInactive.radius : _inactiveColliderSize;
        
        _activeColliderSize = interactionActiveCollider is SphereCollider sphereActive ? sphereActive.radius :
            interactionActiveCollider is CapsuleCollider capsuleActive ? capsuleActive.radius : _activeColliderSize;
        
        // Only the active collider is resized, starting at the inactive radius. For example, with
        // radii 1 and 2, the single enabled collider grows from 1 to 2 when a player enters.
        SetColliderSize(_inactiveColliderSize);
    }

    private void SetColliderSize(float radius)
    {
        switch (interactionActiveCollider)
        {
            case SphereCollider sphere:
                sphere.radius = radius;
                break;
            case CapsuleCollider capsule:
                capsule.radius = radius;
                break;
        }
    }

    private IEnumerator ShowUI()
    {
        if (animator)
        {
            animator.SetBool(AnimHash.Active, true);
        }
        
        // Nothing follows the wait, so the coroutine simply ends 0.3 s after setting Active.
        yield return new WaitForSeconds(0.3f);
    }
}
