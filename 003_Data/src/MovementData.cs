using UnityEngine;

/// <summary>
/// Tuning for one movement mode: how the body accelerates, damps and aligns to the ground, how
/// the skin follows it, and the body collider shape and ground probe used in that mode.
/// </summary>
[CreateAssetMenu(fileName = "MovementData", menuName = "Data/Movement", order = 103)]
public class MovementData : ScriptableObject
{
    [Header("Body")]
    [SerializeField] private float acceleration = 20f;
    [SerializeField] private float maxVelocity = 5f;
    [SerializeField] private float damping = 10f;
    [SerializeField] private float alignmentSpeed = 10f;

    [Header("Skin")]
    [SerializeField] private float followSpeed = 20f;
    [SerializeField] private float turnSpeed = 10f;
    [SerializeField] private Orientation skinOffsetOrientation = new Orientation(Vector3.zero, Vector3.zero, Vector3.one);

    [Header("Collider")]
    [SerializeField] private float bodyColliderHeight = 2f;
    [SerializeField] private Vector3 bodyColliderCenter = new Vector3(0f, 1f, 0f);

    [Header("Ground Check")]
    [SerializeField] private float groundCheckRadius = 0.05f;
    [SerializeField] private float groundCheckLength = 0.1f;

    /// <summary>
    /// Velocity added per unit of input; scaled by the caller's speed and debuff multipliers.
    /// </summary>
    public float Acceleration => acceleration;
    public float MaxVelocity => maxVelocity;
    /// <summary>
    /// Fraction of the local velocity removed per second.
    /// </summary>
    public float Damping => damping;
    public float AlignmentSpeed => alignmentSpeed;
    public float FollowSpeed => followSpeed;
    public float TurnSpeed => turnSpeed;
    public Orientation SkinOffsetOrientation => skinOffsetOrientation;
    public float BodyColliderHeight => bodyColliderHeight;
    public Vector3 BodyColliderCenter => bodyColliderCenter;
    /// <summary>
    /// Added to the collider radius for the ground sphere cast.
    /// </summary>
    public float GroundCheckRadius => groundCheckRadius;
    /// <summary>
    /// Added to half the collider height for the ground sphere cast distance.
    /// </summary>
    public float GroundCheckLength => groundCheckLength;
}
