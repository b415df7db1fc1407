/*
 * Trigger handler: when a player-layer collider enters, the given spawner is told to use
 * respawnPoint for the player found in that collider's parents.
 */
using UnityEngine;

public class MountableRespawnPointSetter : MonoBehaviour
{
	[SerializeField]
	private MountableSpawner mountableSpawner;
	[SerializeField]
	private Transform respawnPoint;

	public virtual void OnTriggerEnter(Collider other)
	{
		if(!AssetManager.I.Assets.Layers.player.LayerMaskContainsLayer(other.gameObject.layer)) return;

		var player = other.GetComponentInParent<Player>();

		mountableSpawner.SetRespawnPoint(player, respawnPoint);
	}
}
