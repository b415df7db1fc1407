using System;
using System.Collections.Generic;
using UnityEngine;

namespace Triggers
{
    /// <summary>
    /// Trigger volume around a boss arena. It keeps the players that are inside and raises
    /// OnPlayerEnter once for each player that comes in; a player that walks out alive is dropped
    /// from the list. Dead players are left for the fight controller to remove.
    /// </summary>
    public class BossTrigger : MonoBehaviour
    {
        public event Action<Player> OnPlayerEnter;

        public HashSet<Player> PlayersInArena { get; } = new HashSet<Player>();

        private void OnTriggerEnter(Collider other)
        {
            if (AssetManager.I.Assets.Layers.billboard.LayerMaskContainsLayer(other.gameObject.layer))
                return;

            Player player = other.GetComponentInParent<Player>();

            if (player == null || !player.State.Alive)
                return;

            if (PlayersInArena.Add(player))
                OnPlayerEnter?.Invoke(player);
        }

        private void OnTriggerExit(Collider other)
        {
            if (AssetManager.I.Assets.Layers.billboard.LayerMaskContainsLayer(other.gameObject.layer))
                return;

            Player player = other.GetComponentInParent<Player>();

            if (player == null || !player.State.Alive)
                return;

            PlayersInArena.Remove(player);
        }
    }
}
