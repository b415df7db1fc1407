/*
 * Places the gate at its parent's origin and anchors its hinge there about a vertical axis before
 * the base initialization runs.
 */
using System;
using UnityEngine;

public class DynamicGate : LevelElement
{
    [Space]
    [SerializeField] private new Rigidbody rigidbody;
    [SerializeField] private HingeJoint hingeJoint;

    public override void Initialize(Level level, Action onInitialized = null)
    {
        base.transform.localRotation = Quaternion.identity;
        base.transform.localPosition = Vector3.zero;
        hingeJoint.axis = base.transform.position.normalized;
        // Uses the world position after the local reset, so the hinge sits at the parent's origin.
        hingeJoint.connectedAnchor = base.transform.position;
        hingeJoint.axis = Vector3.up;

        base.Initialize(level, onInitialized);
    }
}
