/*
 * Visual body that trails a mountable's physics body instead of being parented to it. Initialize
 * ties it to a Mountable and its MountableMovement, which OnLateUpdate and SetMovementType then
 * read. It also makes the listed floor colliders ignore both the skin and mountable colliders.
 * OnLateUpdate eases position and rotation toward the body, feeds a smoothed speed to the animator
 * and starts or stops raft sounds. SetMovementType applies the current MovementData's skin
 * orientation. OnReturn restores the ignored collisions when the object goes back to the pool.
 */
using UnityEngine;

// ReSharper disable once CheckNamespace

public class MountableSkin : MonoBehaviour, IPoolable
{
	[SerializeField]
	private float visualVelocitySmoothing = 10f;

	[Space]
	[SerializeField]
	private new Rigidbody rigidbody;
	[SerializeField]
	private new CapsuleCollider collider;
	[SerializeField]
	private Collider[] floorColliders;
	[SerializeField]
	private bool hasSail;

	[Space]
	[SerializeField]
	private Animator animator;
	[SerializeField]
	private AnimatorEventHandler animatorEventHandler;

	[Space]
	[SerializeField]
	private Transform centerPoint;
	[SerializeField]
	private Transform billboardPoint;
	[SerializeField]
	private Transform pawnPoint;

	private Transform _cachedTransform;

	/// <summary>
	/// Cached from Initialize; OnLateUpdate and SetMovementType need these set first.
	/// </summary>
	private Transform mountableTransform;
	private MountableMovement mountableMovement;

	private Vector3 defaultColliderCenter;
	/// <summary>
	/// Offset, rotation and scale from the active MovementData; applied by SetMovementType and used
	/// every late update.
	/// </summary>
	private Orientation orientation;
	
	private float velocity;
	private bool moving;

	public Rigidbody Rigidbody => rigidbody;
	public CapsuleCollider Collider => collider;

	private Animator Animator => animator;
	public AnimatorEventHandler AnimatorEventHandler => animatorEventHandler;

	public Transform CenterPoint => centerPoint;
	public Transform BillboardPoint => billboardPoint;
	public Transform PawnPoint => pawnPoint;

	public bool Initialized { get; protected set; }

	public Mountable Mountable { get; private set; }
	public MountableSkin SkinPrefab { get; private set; }

	public void OnSpawn() {}

	public void OnReturn()
	{
		// Guard so a skin that was never initialized, or already returned, does not touch
		// collision pairs.
		if(!Initialized) return;
		
		Initialized = false;

		for(var i = 0; i < floorColliders.Length; i++)
		{
			var floorCollider = floorColliders[i];

			Physics.IgnoreCollision(collider, floorCollider, false);
			Physics.IgnoreCollision(Mountable.Collider, floorCollider, false);
		}
	}

#region Public methods

	public void Initialize(Mountable mountable, MountableSkin skinPrefab)
	{
		Mountable = mountable;
		SkinPrefab = skinPrefab;

		_cachedTransform = transform;

		mountableTransform = mountable.transform;
		mountableMovement = mountable.Movement;

		// Stored once so later orientation offsets are added to the prefab's center and do not
		// build on each other.
		defaultColliderCenter = collider.center;

		name = mountable.MountableData.MountableName + "Skin";

		var position = mountableTransform.position;
		var rotation = mountableTransform.rotation;

		// Becomes a sibling of the mountable, so it can lag and smooth without inheriting the
		// body's transform directly.
		transform.SetParent(mountableTransform.parent);
		transform.SetPositionAndRotation(position, rotation);

		rigidbody.position = position;
		rigidbody.rotation = rotation;

		for(var i = 0; i < floorColliders.Length; i++)
		{
			var floorCollider = floorColliders[i];

			// Floor colliders stop blocking both the skin and the mountable, so the rider can
			// stand inside the mount.
			Physics.IgnoreCollision(collider, floorCollider);
			Physics.IgnoreCollision(mountable.Collider, floorCollider);
		}

		Initialized = true;
	}

	public void OnLateUpdate()
	{
		// Follow target is the body position plus the orientation offset expressed in the body's
		// space.
		var followPoint = mountableTransform.position + mountableTransform.TransformVector(orientation.Offset);
		var newPosition = Vector3.Slerp(transform.position, followPoint, mountableMovement.MovementData.FollowSpeed * Time.deltaTime);

		// Faces the body's current local movement direction, then adds the orientation's fixed
		// rotation.
		var lookingRotation = mountableTransform.rotation * Quaternion.LookRotation(mountableMovement.LocalDirection);
		var newRotation = Quaternion.Slerp(transform.rotation, lookingRotation * orientation.Rotation, mountableMovement.MovementData.TurnSpeed * Time.deltaTime);

		_cachedTransform.SetPositionAndRotation(newPosition, newRotation);

		// Smoothed speed; with smoothing 10 and a 0.016 frame, moving from 0 toward 5 gives 0.8
		// after one frame.
		velocity = Mathf.Lerp(velocity, mountableMovement.LocalVelocity.magnitude, visualVelocitySmoothing * Time.deltaTime);
		Animator.SetFloat(AnimHash.SpeedZ, velocity);

		// Sail sounds fire only on state changes, so start and stop each play once per transition
		// around the 0.1 speed threshold.
		if(hasSail)
		{
			if(Mountable.Active && velocity > 0.1f)
			{
				if(!moving)
				{
					moving = true;
					SoundManager.I.RaftGo();
				}
			}
			else
			{
				if(moving)
				{
					moving = false;
					SoundManager.I.RaftStop();
				}
			}
		}
	}

	public void SetMovementType(MovementType movementType)
	{
		animator.SetInteger(AnimHash.MovementType, (int)movementType);

		orientation = mountableMovement.MovementData.SkinOffsetOrientation;

		// Applied to the default center, not the current one, so repeated type changes do not
		// accumulate offsets.
		collider.center = defaultColliderCenter + orientation.Offset;

		transform.localScale = orientation.Scale;
	}

#endregion
}
