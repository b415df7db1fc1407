/*
 * Moves a mountable body over a round world whose "up" is the direction from the world origin to
 * the body. Callers set a wish velocity with the MoveInDirection methods. OnLateUpdate turns that
 * into MoveVelocity and clears it, so input must be given again each frame. OnFixedUpdate probes
 * the ground and reacts to its layer (death, lava, poison, water, vehicle). It then picks
 * per-terrain MovementData and applies damping, input, a speed cap, gravity or ground snapping,
 * and alignment to the surface normal. Surface radius, gravity and clipping threshold start from
 * the Level and follow change events until the object is destroyed.
 */
using System;
using UnityEngine;

[Serializable]
public class MountableMovement : MountableComponent
{
	[Space]
	[SerializeField]
	protected Surface surface;
	[SerializeField]
	protected MovementType movementType;

	[Space]
	[SerializeField]
	protected GroundTile groundTile;
	[SerializeField]
	protected bool grounded;

	protected Rigidbody rigidbody;
	protected CapsuleCollider collider;

	protected float surfaceRadius;
	protected float surfaceGravity;
	protected float surfaceClippingThreshold;
	protected float surfaceClippingRadius;

	protected float movementAvailableTime;
	protected float movementTypeChangeAvailableTime;

	protected Vector3 normal;
	protected Vector3 nextMoveVelocity;

	/// <summary>
	/// Fixed buffer for the non-allocating sphere cast; ground contacts beyond five in one probe
	/// are dropped.
	/// </summary>
	protected RaycastHit[] groundHits = new RaycastHit[5];

	protected int groundLayer;
	protected int groundLayerMask;

	protected AssetData.LayerMasks layers;

	/// <summary>
	/// Highest contact from the last successful ground probe; its point fixes the snap height while
	/// grounded.
	/// </summary>
	protected RaycastHit groundHit;

	public Vector3 Normal => normal;

	public Rigidbody Rigidbody => rigidbody;

	public GroundTile GroundTile => groundTile;

	public Vector3 InputDirection { get; private set; } = Vector3.forward;
	public Vector3 LocalDirection { get; private set; } = Vector3.forward;

	public Vector3 SpawnPosition { get; private set; }
	public Quaternion SpawnRotaton { get; private set; }

	public MovementData MovementData { get; private set; }

	public Vector3 MoveVelocity { get; private set; }
	public Vector3 LocalVelocity { get; private set; }

	private void OnDestroy()
	{
		// Undoes the subscriptions made at the end of Initialize, so the event manager no longer
		// calls back into this destroyed object.
		EventManager.Events.OnSurfaceRadiusChanged.RemoveListener(OnSurfaceRadiusChanged);
		EventManager.Events.OnSurfaceGravityChanged.RemoveListener(OnSurfaceGravityChanged);
		EventManager.Events.OnSurfaceClippingThresholdChanged.RemoveListener(OnSurfaceClippingThresholdChanged);
	}

	public override void Initialize(Level level, Mountable mountable)
	{
		base.Initialize(level, mountable);

		Level = level;

		rigidbody = mountable.Rigidbody;
		collider = mountable.Collider;

		layers = AssetManager.I.Assets.Layers;

		groundLayerMask = (int)layers.ground;

		// Radius and threshold both feed surfaceClippingRadius, which is recomputed whichever of
		// the two arrives last.
		SetSurfaceRadius(mountable.Level.LevelSurfaceRadius);
		SetSurfaceGravity(mountable.Level.LevelSurfaceGravity);
		SetSurfaceClippingThreshold(mountable.Level.LevelSurfaceClippingThreshold);

		rigidbody.position = transform.position;
		rigidbody.rotation = transform.rotation;

		SetSpawnPoint(transform);

		// Forced so MovementData and the collider shape are assigned even when the serialized
		// movementType is already Grounded.
		SetMovementType(MovementType.Grounded, true);

		EventManager.Events.OnSurfaceRadiusChanged.AddListener(OnSurfaceRadiusChanged);
		EventManager.Events.OnSurfaceGravityChanged.AddListener(OnSurfaceGravityChanged);
		EventManager.Events.OnSurfaceClippingThresholdChanged.AddListener(OnSurfaceClippingThresholdChanged);
	}

	private void SetSurfaceRadius(float radius)
	{
		surfaceRadius = radius;
		UpdateSurfaceClippingRadius();
	}

	private void SetSurfaceGravity(float gravity)
	{
		surfaceGravity = gravity;
	}

	private void SetSurfaceClippingThreshold(float clippingThreshold)
	{
		surfaceClippingThreshold = clippingThreshold;
		UpdateSurfaceClippingRadius();
	}

	private void UpdateSurfaceClippingRadius()
	{
		// Falling below this radius counts as clipping into the world; for example, radius 100 and
		// threshold 5 give 95.
		surfaceClippingRadius = surfaceRadius - surfaceClippingThreshold;
	}

	/// <summary>
	/// Input is consumed once per frame: whatever MoveInDirection set since the last call becomes
	/// MoveVelocity, and with no new input MoveVelocity drops to zero.
	/// </summary>
	public override void OnLateUpdate(float deltaTime, params bool[] args)
	{
		if(nextMoveVelocity != Vector3.zero)
		{
			MoveVelocity = nextMoveVelocity;
			nextMoveVelocity = Vector3.zero;
		}
		else
		{
			MoveVelocity = Vector3.zero;
		}
	}

	public override void OnFixedUpdate(float fixedDeltaTime, params bool[] args)
	{
		// The body's position direction from the world origin serves as the local up for probing,
		// gravity and alignment.
		normal = rigidbody.position.normalized;

		UpdateGroundState();

		if(grounded)
		{
			// Death ground destroys the mountable, killing the rider first if one is mounted,
			// unless the mountable data opts out.
			if(layers.death.LayerMaskContainsLayer(groundLayer) && !MountableData.IgnoreDeathLayer)
			{
				if(Mountable.Active)
				{
					Mountable.Pawn.Kill(AttackType.None);
				}

				Mountable.Destroy();
			}

			if(Mountable.Active)
			{
				if(layers.lava.LayerMaskContainsLayer(groundLayer))
				{
					Mountable.Pawn.Effects.AddDefaultDebuff(Data.PawnDebuffType.Fire);
				}
				else if(layers.poison.LayerMaskContainsLayer(groundLayer))
				{
					Mountable.Pawn.Effects.AddDefaultDebuff(Data.PawnDebuffType.Poison);
				}
			}

			// Water switches to swimming at once and ignores the 0.2 second change cooldown;
			// otherwise the new type comes from a vehicle check, then the tile's biome, then the
			// Surface, then plain ground.
			if(layers.water.LayerMaskContainsLayer(groundLayer))
			{
				SetMovementType(MovementType.Swimming);
				
				if(Mountable.Active)
				{
					Mountable.Pawn.Effects.RemoveDebuff(Data.PawnDebuffType.Fire);
				}
			}
			else if(Time.time >= movementTypeChangeAvailableTime)
			{
				if(layers.vehicle.LayerMaskContainsLayer(groundLayer) || layers.vehiclePuzzle.LayerMaskContainsLayer(groundLayer))
				{
					// Landing on a vehicle dismounts instead of changing the movement type.
					if(groundHit.collider.gameObject.GetComponentInParent<Vehicle>())
					{
						Mountable.Deactivate();
					}
				}
				else if(groundTile && groundTile.BiomeData)
				{
					SetMovementType(groundTile.BiomeData.MovementType);
				}
				else if(surface)
				{
					SetMovementType(surface.MovementType);
				}
				else
				{
					SetMovementType(MovementType.Grounded);
				}
			}
		}

		var localVelocity = transform.InverseTransformDirection(rigidbody.velocity);

		// Exponential-style damping; with Damping 2 and a 0.02 step the velocity is scaled by
		// 0.96.
		localVelocity -= localVelocity * (MovementData.Damping * fixedDeltaTime);

		// SetMovementCooldown can hold back input here while damping and gravity still apply.
		if(Time.time >= movementAvailableTime)
		{
			localVelocity += MoveVelocity * fixedDeltaTime;
		}

		var horizontalVelocity = localVelocity.SetY(0f);

		// Only horizontal speed is capped; for example (5,0,12) has magnitude 13 and with
		// MaxVelocity 6.5 becomes (2.5,0,6).
		if(horizontalVelocity.magnitude > MovementData.MaxVelocity)
		{
			horizontalVelocity = horizontalVelocity.normalized * MovementData.MaxVelocity;
		}

		if(grounded)
		{
			// Grounded bodies lose all vertical velocity and are placed at the hit point's
			// distance from the origin along the normal, so they ride the ground height exactly.
			localVelocity = horizontalVelocity;

			rigidbody.position = Level.transform.position + normal * groundHit.point.magnitude;
		}
		else
		{
			// Gravity adds surfaceGravity × 10 × step to the downward speed; gravity 9.8 at a 0.02
			// step removes 1.96 per step.
			localVelocity = horizontalVelocity.SetY(localVelocity.y) - new Vector3(0f, surfaceGravity * 10f * fixedDeltaTime, 0f);

			if(transform.position.magnitude < surfaceClippingRadius)
			{
				// Recovers a body that sank under the surface by lifting it to one unit above the
				// surface radius.
				rigidbody.position = Level.transform.position + normal * (surfaceRadius + 1f);
			}
		}

		LocalVelocity = localVelocity;
		rigidbody.velocity = transform.TransformDirection(localVelocity);

		var direction = transform.up;

		// Rotation that turns the current up onto the normal, applied on top of the current
		// rotation and approached gradually by AlignmentSpeed × step.
		var targetRotation = Quaternion.FromToRotation(direction, normal) * transform.rotation;

		rigidbody.rotation = Quaternion.Slerp(transform.rotation, targetRotation, MovementData.AlignmentSpeed * fixedDeltaTime);
	}

	public virtual void SetMovementType(MovementType type, bool force = false)
	{
		// Repeated calls with the current type do nothing unless forced, which keeps the change
		// cooldown from being restarted every physics step.
		if(type == movementType && !force) return;
		
		movementType = type;

		switch(type)
		{
			case MovementType.Swimming: MovementData = MountableData.MovementDatas.water; break;
			case MovementType.HillClimbing: MovementData = MountableData.MovementDatas.hills; break;
			case MovementType.LandMid: MovementData = MountableData.MovementDatas.landMid; break;
			case MovementType.LandHigh: MovementData = MountableData.MovementDatas.landHigh; break;
			case MovementType.VehiclePuzzle: MovementData = MountableData.MovementDatas.vehiclePuzzle; break;
			case MovementType.Puzzle: MovementData = MountableData.MovementDatas.puzzle; break;
			case MovementType.CaveExploring: MovementData = MountableData.MovementDatas.caves; break;
			case MovementType.Lava: MovementData = MountableData.MovementDatas.lava; break;
			case MovementType.Swamp: MovementData = MountableData.MovementDatas.swamp; break;
			case MovementType.Dungeon: MovementData = MountableData.MovementDatas.dungeon; break;
			case MovementType.Vehicle: MovementData = MountableData.MovementDatas.vehicle; break;
			case MovementType.Underwater: MovementData = MountableData.MovementDatas.underwater; break;
			// Sleeping keeps whatever MovementData was active before, and the collider and skin
			// are still refreshed from it.
			case MovementType.Sleeping: break;
			default: MovementData = MountableData.MovementDatas.ground; break;
		}

		collider.height = MovementData.BodyColliderHeight;
		collider.center = MovementData.BodyColliderCenter;

		// The skin reads MovementData for its orientation, so this must follow the assignment
		// above.
		Mountable.Skin.SetMovementType(movementType);

		// Blocks non-water automatic type changes in OnFixedUpdate for 0.2 seconds.
		movementTypeChangeAvailableTime = Time.time + 0.2f;
	}

	public virtual void MoveInDirection(Vector3 localDirection, float speedMultiplier = 1f)
	{
		// Zero input is ignored and leaves the stored directions unchanged, since a zero vector
		// cannot be normalized.
		if(localDirection == Vector3.zero) return;

		InputDirection = LocalDirection = localDirection.normalized;

		nextMoveVelocity = LocalDirection * (MovementData.Acceleration * speedMultiplier);
	}

	public virtual void MoveInDirectionRelativeToPoint(Vector3 localDirection, Vector3 point, float speedMultiplier = 1f)
	{
		if(localDirection == Vector3.zero) return;

		InputDirection = localDirection.normalized;

		// The look rotation faces away from the point in the local horizontal plane, so forward
		// input moves away from it and backward input moves toward it.
		LocalDirection = Quaternion.LookRotation(-transform.InverseTransformPoint(point).SetY(0)) * InputDirection;
		nextMoveVelocity = LocalDirection * (MovementData.Acceleration * speedMultiplier);
	}

	public virtual void MoveToPoint(Vector3 worldPoint, float speedMultiplier = 1f)
	{
		// The target is flattened onto the local horizontal plane; a target straight above, below
		// or at the body gives zero, and the body then keeps its forward direction.
		var xz = Vector3.ProjectOnPlane(worldPoint - transform.position, transform.up).normalized;

		if(xz.magnitude == 0)
		{
			xz = transform.forward;
		}

		MoveInDirection(transform.InverseTransformDirection(xz), speedMultiplier);
	}

	public void AddForce(Vector3 force)
	{
		// The same impulse goes to both the body and the skin, so they are pushed together.
		rigidbody.AddForce(force, ForceMode.Impulse);
		Mountable.Skin.Rigidbody.AddForce(force, ForceMode.Impulse);
	}

	public void AddLocalForce(Vector3 localForce)
	{
		var point = Mountable.Skin.CenterPoint;
		// The local force is taken relative to the skin's center point orientation, not the
		// body's.
		var force = Quaternion.LookRotation(point.forward, point.up) * localForce;

		rigidbody.AddForce(force, ForceMode.Impulse);
		Mountable.Skin.Rigidbody.AddForce(force, ForceMode.Impulse);
	}

	public void SetMovementCooldown(float cooldown)
	{
		if(cooldown <= 0) return;

		// The cooldown can only be extended; with available time 10.5, current time 10 and
		// cooldown 0.3, it stays 10.5.
		movementAvailableTime = Mathf.Max(movementAvailableTime, Time.time + cooldown);
	}

	public void SetSpawnPoint(Transform transform)
	{
		SpawnPosition = transform.position;
		SpawnRotaton = transform.rotation;
	}

	public virtual void SetSurface(Surface newSurface)
	{
		if(newSurface == surface) return;

		surface = newSurface;
	}

#region Event

	public void OnActivate()
	{
		// Takes over the rider's current facing so the mount does not snap to a default direction
		// when activated.
		InputDirection = Mountable.Pawn.Movement.InputDirection;
		LocalDirection = Mountable.Pawn.Movement.LocalDirection;
	}

#endregion

#region Private

	private void UpdateGroundState()
	{
		var hitResults = groundHits;
		var groundHit = new RaycastHit();
		var origin = transform.TransformPoint(collider.center);
		var radius = collider.radius + MovementData.GroundCheckRadius;
		var distance = (collider.height * 0.5f) + MovementData.GroundCheckLength;

		// Find ground-layer near ground

		var hitCount = Physics.SphereCastNonAlloc(origin, radius, -normal, hitResults, distance, groundLayerMask);

		if(hitCount > 0)
		{
			Collider groundCollider = null;

			var nearestSqrDistance = float.PositiveInfinity;
			var groundHitMaximumOffset = float.NegativeInfinity;

			// Find ground collider

			for(var i = 0; i < hitCount; i++)
			{
				// Get hit results

				var hit = hitResults[i];

				// Is hit point zero?

				if(hit.point == Vector3.zero)
				{
					var hitColliderUp = hit.collider.transform.up;

					var offset = Vector3.ProjectOnPlane(hit.collider.transform.position - origin, hitColliderUp) - hitColliderUp;
					var direction = offset.normalized;

					if(direction != Vector3.zero)
					{
						var ray = new Ray(origin, direction);

						if(!hit.collider.Raycast(ray, out hit, offset.magnitude))
						{
							continue;
						}
					}
				}

				// Calculate indicators of hit point

				var maximumOffset = transform.InverseTransformPoint(hit.point).y;

				if(maximumOffset > groundHitMaximumOffset)
				{
					groundHit = hit;
					groundHitMaximumOffset = maximumOffset;
				}
				
				var sqrDistance = (origin - hit.point).sqrMagnitude;

				if(sqrDistance < nearestSqrDistance)
				{
					groundCollider = hit.collider;
					nearestSqrDistance = sqrDistance;
				}
			}

			// Have ground collider?

			if(groundCollider)
			{
				var groundTile = groundCollider.GetComponentInParent<GroundTile>();

				var groundLayer = 0;

				if(groundTile)
				{
					// On a tile the layer comes from its surface mesh collider, so the tile's own
					// layer decides hazards and movement type.
					groundLayer = groundTile.SurfaceMeshCollider.gameObject.layer;
				}
				else
				{
					groundLayer = groundHit.collider.gameObject.layer;
				}

				// Ground on a layer this mountable cannot see returns here without clearing state,
				// so the previous step's ground values remain.
				if(!MountableData.VisibleLayers.LayerMaskContainsLayer(groundLayer)) return;

				SetSurface(groundCollider.GetComponentInParent<Surface>());
				
				grounded = true;
				
				this.groundHit = groundHit;
				this.groundTile = groundTile;

				this.groundLayer = groundLayer;

				return;
			}
		}

		// With no usable hit all ground state is cleared and the body counts as airborne.
		surface = null;
		
		grounded = false;
		
		groundTile = null;

		groundLayer = default;
	}

#endregion

#region Event

	[CalledByEvent]
	private void OnSurfaceRadiusChanged(float surfaceRadius)
	{
		SetSurfaceRadius(surfaceRadius);
	}

	[CalledByEvent]
	private void OnSurfaceGravityChanged(float surfaceGravity)
	{
		SetSurfaceGravity(surfaceGravity);
	}

	[CalledByEvent]
	private void OnSurfaceClippingThresholdChanged(float surfaceClippingThreshold)
	{
		SetSurfaceClippingThreshold(surfaceClippingThreshold);
	}

#endregion
}
