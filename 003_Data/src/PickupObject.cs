/*
 * Moves a spawned pickup with coroutines. Initialize stores the prefab and the main player's
 * camera controller, and one overload also places the pickup at a randomized spawn point. Throw
 * steps a ballistic flight frame by frame, and the two Animate overloads blend the pickup toward a
 * target transform. Throw keeps its running coroutine in one field, and both Animate overloads
 * share another, so a new call of the same kind stops the previous one while a throw and an
 * animation can still run together. Initialize must run before any billboard animation, because
 * those read the stored camera controller.
 */
using System;
using System.Collections;
using UnityEngine;

public class PickupObject : MonoBehaviour
{
	/// <summary>
	/// When set, both Animate overloads take rotation from the player camera instead of from the
	/// copyRotation or plain targetRotation path.
	/// </summary>
	[SerializeField]
	private bool billboard;

	/// <summary>
	/// Throw uses these defaults in place of any damping, gravity or duration argument equal to
	/// zero, so an explicit zero cannot be requested.
	/// </summary>
	[SerializeField]
	private float defaultDamping = 0.8f;

	[SerializeField]
	private float defaultGravity = 26f;

	[SerializeField]
	private float defaultDuration = 2f;

	/// <summary>
	/// Each new Throw call stops and replaces this handle, and it is cleared only when a throw runs
	/// its full duration.
	/// </summary>
	private Coroutine throwSequenceCoroutine;

	/// <summary>
	/// Both Animate overloads share this handle, so either one cancels an animation started by the
	/// other.
	/// </summary>
	private Coroutine animationSequenceCoroutine;

	private PlayerCameraController _playerCameraController;

	public PickupObject Prefab { get; private set; }

	private void OnDestroy()
	{
		StopAllCoroutines();
	}

	public void Initialize(Level level, PickupObject prefab = null)
	{
		Prefab = prefab;
		// The camera controller is cached so billboard animations can face the camera, which
		// requires level.MainPlayer to be set at this point.
		_playerCameraController = level.MainPlayer.CameraController;
	}

	public void Initialize(Level level, PickupObject prefab, Vector3 spawnPosition, Quaternion spawnRotation, Vector3 spawnScale, float spawnRadius = 0f, bool insideUnitSphere = false)
	{
		Initialize(level, prefab);
		// With spawnRadius 2 and onUnitSphere, the pickup lands exactly 2 units from spawnPosition
		// in a random direction, while insideUnitSphere allows any distance up to 2.
		if (spawnRadius > 0f)
		{
			spawnPosition += (insideUnitSphere ? UnityEngine.Random.insideUnitSphere : UnityEngine.Random.onUnitSphere) * spawnRadius;
		}
		base.transform.position = spawnPosition;
		base.transform.rotation = spawnRotation;
		base.transform.localScale = spawnScale;
	}

	public Coroutine Throw(Vector3 force, Vector3 torque, float damping = 0f, float gravity = 0f, float duration = 0f, Action callback = null, AnimationCurve velocityCurve = null)
	{
		// The old throw is stopped before the active check, so a call on an inactive object still
		// cancels it and then returns null.
		if (throwSequenceCoroutine != null)
		{
			StopCoroutine(throwSequenceCoroutine);
		}
		if (!base.gameObject.activeInHierarchy)
		{
			return null;
		}
		return throwSequenceCoroutine = StartCoroutine(ThrowSequence());
		IEnumerator ThrowSequence()
		{
			// Zero arguments are resolved to the serialized defaults on the coroutine's first
			// step.
			if (damping == 0f)
			{
				damping = defaultDamping;
			}
			if (gravity == 0f)
			{
				gravity = defaultGravity;
			}
			if (duration == 0f)
			{
				duration = defaultDuration;
			}
			float elapsedTime = 0f;
			float deltaTime = 0f;
			Vector3 localForce = force;
			Vector3 localTorque = torque;
			bool velocityCurveIsAvailable = velocityCurve != null;
			// On flat levels gravity pulls along world down, and otherwise it points toward the
			// world origin.
			if (LevelManager.I.CurrentLevel.LevelSurfaceType == LevelSurfaceType.Flat)
			{
				while (elapsedTime < duration)
				{
					deltaTime = UnityEngine.Time.deltaTime;
					elapsedTime += deltaTime;
					// Position moves with last frame's velocity before that velocity is updated,
					// and torque is applied as Euler degrees per second.
					base.transform.position += localForce * deltaTime;
					base.transform.rotation *= Quaternion.Euler(localTorque * deltaTime);
					// A velocity curve replaces damping and gravity entirely: a curve value of 0.5
					// at one second makes the velocity half the launch force.
					if (velocityCurveIsAvailable)
					{
						localForce = force * velocityCurve.Evaluate(elapsedTime);
						localTorque = torque * velocityCurve.Evaluate(elapsedTime);
					}
					else
					{
						// Each frame removes the fraction damping*deltaTime of the velocity, so
						// damping 0.8 at 60 fps keeps about 98.7 percent per frame.
						localForce -= localForce * (damping * deltaTime);
						localTorque -= localTorque * (damping * deltaTime);
						localForce -= Vector3.up * (gravity * deltaTime);
					}
					yield return null;
				}
			}
			else
			{
				while (elapsedTime < duration)
				{
					deltaTime = UnityEngine.Time.deltaTime;
					elapsedTime += deltaTime;
					base.transform.position += localForce * deltaTime;
					base.transform.rotation *= Quaternion.Euler(localTorque * deltaTime);
					if (velocityCurveIsAvailable)
					{
						localForce = force * velocityCurve.Evaluate(elapsedTime);
						localTorque = torque * velocityCurve.Evaluate(elapsedTime);
					}
					else
					{
						localForce -= localForce * (damping * deltaTime);
						localTorque -= localTorque * (damping * deltaTime);
						// Gravity is subtracted along the position's direction from the origin,
						// which pulls the pickup toward the center.
						localForce -= base.transform.position.normalized * (gravity * deltaTime);
					}
					yield return null;
				}
			}
			// The callback runs only when the full duration elapses, so a throw stopped by another
			// Throw call never invokes it.
			callback?.Invoke();
			throwSequenceCoroutine = null;
		}
	}

	public Coroutine Animate(Transform target, float duration = 0.5f, AnimationCurve curve = null, bool copyRotation = false, bool copyScale = false, Action callback = null)
	{
		if (animationSequenceCoroutine != null)
		{
			StopCoroutine(animationSequenceCoroutine);
		}
		if (!base.gameObject.activeInHierarchy)
		{
			return null;
		}
		return animationSequenceCoroutine = StartCoroutine(AnimationSequence());
		IEnumerator AnimationSequence()
		{
			// This overload eases linearly by default, while the other overload defaults to a
			// smooth curve.
			if (curve == null)
			{
				curve = Curves.linear;
			}
			// Start values are captured once, but the target's position is re-read every frame, so
			// the pickup follows a moving target.
			Vector3 oldPosition = base.transform.position;
			Vector3 oldLocalScale = base.transform.localScale;
			Quaternion oldRotation = base.transform.rotation;
			float progress = 0f;
			while (progress < 1f)
			{
				// If the target is destroyed partway, the sequence ends without invoking the
				// callback.
				if (!target)
				{
					yield break;
				}
				// With duration 0.5 at 60 fps, progress reaches 1 after about 30 frames, and the
				// final step may pass 1 before the curve samples it.
				progress += UnityEngine.Time.deltaTime / duration;
				float ratio = curve.Evaluate(progress);
				base.transform.position = Vector3.Lerp(oldPosition, target.position, ratio);
				// Billboard overrides copyRotation and snaps to the camera rotation every frame
				// without blending.
				if (billboard)
				{
					base.transform.rotation = _playerCameraController.Rotation;
				}
				else if (copyRotation)
				{
					base.transform.rotation = Quaternion.Lerp(oldRotation, target.rotation, ratio);
				}
				if (copyScale)
				{
					base.transform.localScale = Vector3.Lerp(oldLocalScale, target.localScale, ratio);
				}
				yield return null;
			}
			callback?.Invoke();
			animationSequenceCoroutine = null;
		}
	}

	public Coroutine Animate(Transform target, Quaternion targetRotation, Vector3 targetScale, float duration = 0.5f, AnimationCurve curve = null, AnimationCurve scaleCurve = null, Action callback = null, bool unclampedScale = false)
	{
		if (animationSequenceCoroutine != null)
		{
			StopCoroutine(animationSequenceCoroutine);
		}
		if (!base.gameObject.activeInHierarchy)
		{
			return null;
		}
		return animationSequenceCoroutine = StartCoroutine(AnimationSequence());
		IEnumerator AnimationSequence()
		{
			if (curve == null)
			{
				curve = Curves.smooth;
			}
			if (scaleCurve == null)
			{
				scaleCurve = Curves.smooth;
			}
			Vector3 oldPosition = base.transform.position;
			Vector3 oldLocalScale = base.transform.localScale;
			Quaternion oldRotation = base.transform.rotation;
			float progress = 0f;
			while (progress < 1f)
			{
				if (!target)
				{
					yield break;
				}
				progress += UnityEngine.Time.deltaTime / duration;
				float ratio = curve.Evaluate(progress);
				base.transform.position = Vector3.Lerp(oldPosition, target.position, ratio);
				if (billboard)
				{
					// The target rotation is applied relative to the camera, whose rotation is
					// re-read every frame.
					Quaternion quaternion = _playerCameraController.Rotation * targetRotation;
					base.transform.rotation = Quaternion.Lerp(oldRotation, quaternion, ratio);
				}
				else
				{
					base.transform.rotation = Quaternion.Lerp(oldRotation, targetRotation, ratio);
				}
				// LerpUnclamped lets a scale curve overshoot past the start or target scale,
				// whereas Lerp caps the result at those endpoints.
				if (unclampedScale)
				{
					base.transform.localScale = Vector3.LerpUnclamped(oldLocalScale, targetScale, scaleCurve.Evaluate(progress));
				}
				else
				{
					base.transform.localScale = Vector3.Lerp(oldLocalScale, targetScale, scaleCurve.Evaluate(progress));
				}
				yield return null;
			}
			callback?.Invoke();
			animationSequenceCoroutine = null;
		}
	}
}
