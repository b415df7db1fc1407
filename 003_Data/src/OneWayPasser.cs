using UnityEngine;

/// <summary>
/// Custom level element, used to create custom collision behavior for specific layers. 
/// </summary>
public class OneWayPasser : MonoBehaviour
{
    /// <summary>
    /// All objects with these layers will be able to pass through collider ONLY in the pass direction.
    /// All other objects won't pass through any side, behaving normally; 
    /// </summary>
    [SerializeField]
    private LayerMask layerMaskToPassInOneDirection;

    /// <summary>
    /// All objects with these layers will be able to pass through collider in any direction always.
    /// </summary>
    [Tooltip("Colliders with these layers will pass through passers collider freely in any direction.\n\n" +
             "Colliders with other layers won't pass through.")]
    [SerializeField]
    private LayerMask layerMaskToIgnoreCollider;

    /// <summary>
    /// Passing direction will be transformed to world space from this transform.
    /// </summary>
    [Tooltip("Green gizmo ray marks pass through side. Red one marks blocked side.")]
    [SerializeField]
    private Vector3 passthroughDirection = Vector3.forward;

    /// <summary>
    /// Should be bigger that 1 for every axis.
    /// </summary>
    [SerializeField]
    private Vector3 triggerSizeMultiplier = Vector3.one * 1.25f;

    /// <summary>
    /// If the objects goes outside trigger and there is the collision between objects still, callbacks won't be triggered anymore. 
    /// To resolve this bug we check in OnTriggerStay if there is any penetration. 
    /// If penetration is less than threshold, the collision is restored.
    /// </summary>
    [SerializeField]
    private float threshold = 0.2f;
    
    [SerializeField]
    private BoxCollider collider;
    [SerializeField]
    private BoxCollider trigger;

    private Vector3 PassthroughDirection => transform.TransformDirection(passthroughDirection.normalized);

    private void Awake()
    {
        collider.isTrigger = false;
        trigger.isTrigger = true;

        // The trigger is scaled from the solid box so objects are detected before they touch the
        // solid box.
        var triggerSize = collider.size;
        trigger.size = new Vector3(
            triggerSize.x * triggerSizeMultiplier.x,
            triggerSize.y * triggerSizeMultiplier.y,
            triggerSize.z * triggerSizeMultiplier.z);
        trigger.center = collider.center;
    }

    /// <summary>
    /// Compares objects layer with layerMaskToIgnoreCollider.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        bool passesIgnoreLayer = layerMaskToIgnoreCollider.LayerMaskContainsLayer(other.gameObject.layer);
        if (!passesIgnoreLayer)
        {
            // Layer is not ignored. Normal collision behavior.
            return;
        }
        
        // Layer is ignored, collision gets disabled. 
        Physics.IgnoreCollision(collider, other, true);
    }
    
    /// <summary>
    /// Compares objects layer with layerMaskToPassInOneDirection.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        int otherLayer = other.gameObject.layer;
        bool ignoreOthers = layerMaskToIgnoreCollider.LayerMaskContainsLayer(otherLayer);
        if (ignoreOthers)
        {
            return;
        }

        bool passesFilter = layerMaskToPassInOneDirection.LayerMaskContainsLayer(otherLayer);
        if (!passesFilter)
        {
            return;
        }

        // The trigger rotation uses this transform's rotation, so the box is assumed not to be
        // rotated relative to this object.
        bool penetrationIsCalculated = Physics.ComputePenetration(
                                           trigger,
                                           trigger.transform.position,
                                           transform.rotation,
                                           other,
                                           other.transform.position,
                                           other.transform.rotation,
                                           out var direction,
                                           out var distance);
        if (!penetrationIsCalculated)
        {
            return;
        }

        // A negative dot product means the penetration points against the pass direction, which is
        // treated as the blocked side.
        if (Vector3.Dot(PassthroughDirection, direction) < 0)
        {
            // Collider comes from the blocked side, collision is restored below threshold
            if (distance < threshold)
            {
                Physics.IgnoreCollision(collider, other, false);
            }
            return;
        }
        
        // Collider comes from the pass through side, collision is ignored
        Physics.IgnoreCollision(collider, other, true);
    }
}
