/*
 * Plays death effects where the object stands, waits half a second, then moves it to
 * respawnTransform and plays the respawn effects. The coroutine runs on LevelManager's instance
 * rather than on this component. When respawningMovableObject is enabled, its graphics are hidden
 * during the wait and scaled back in afterwards, and its physics are held in a resetting state
 * until it is dropped again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

public class ObjectRespawn : MonoBehaviour
{
	[SerializeField]
	private GameObject respawningObject;
	[SerializeField]
	private Transform respawnTransform;
	[SerializeField]
	private Optional<MovableObject> respawningMovableObject;

	[Space]

	[SerializeField]
	private ParticleSystem[] deathEffects;
	[SerializeField]
	private ParticleSystem[] respawnEffects;
	[SerializeField]
	private AnimationCurve appearCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.75f, 1.1f), new Keyframe(1, 1));

	private Vector3 _deathPos;
	

	/// <summary>
	/// The new transform replaces respawnTransform for good, so later plain Respawn calls also use
	/// it.
	/// </summary>
	public void RespawnCustom(Transform newTransform)
    {
		respawnTransform = newTransform;
		Respawn();

	}
    public void Respawn()
	{
		LevelManager.I.StartCoroutine(RespawnObject());
	}
	private IEnumerator RespawnObject() 
	{
		MovableObject movableObject = null;

		// The position is read before the wait and the move, so the death effects play where the
		// object died, not at the respawn point.
		_deathPos = respawningObject.transform.position;
		for (int i = 0; i < deathEffects.Length; i++)
		{
			deathEffects[i].transform.position = _deathPos;
			deathEffects[i].Play();
		}
		
		if (respawningMovableObject.Enabled)
        {
			movableObject = respawningMovableObject.Value;
			// IsResetting stays true for the whole 0.5 second gap and is cleared only after the
			// object has been moved.
			movableObject.PhysicsObject.IsResetting = true;
			movableObject.ReleaseBillboardEntities();
			if (movableObject.Graphics)
			{
				movableObject.Graphics.SetActive(false);
			}
        }
		
		yield return new WaitForSeconds(0.5f); 
		
		respawningObject.transform.position = respawnTransform.position;

		for(int i = 0; i < respawnEffects.Length; i++)
		{
			respawnEffects[i].Play();
		}

		if (respawningMovableObject.Enabled)
		{
			// The scale-in coroutine runs on the movable object itself, so it is started only
			// while that object is active. appearCurve overshoots to 1.1 at 75% of the 0.25
			// seconds, then settles at 1.
			if (movableObject.Graphics && movableObject.gameObject.activeInHierarchy)
			{
				var graphicsT = movableObject.Graphics.transform;
				graphicsT.localScale = Vector3.zero;
				movableObject.Graphics.SetActive(true);
				var appearRoutine = new TransitionLocalScale(graphicsT, 0.25f, Vector3.zero, Vector3.one, appearCurve)
					.GetTransition();
				movableObject.StartCoroutine(appearRoutine);
			}
			movableObject.PhysicsObject.IsResetting = false;
			// Physics are switched off here and back on 0.01 seconds later, just before Drop.
			movableObject.PhysicsObject.Toggle(false);
			movableObject.Appear();
			LevelManager.I.StartDelayed(() =>
			{
				movableObject.PhysicsObject.Toggle(true);
				movableObject.Drop();
			}, 0.01f);
		}
	}
}
