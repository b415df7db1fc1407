/*
 * Places a marker on the level map that tracks one player. Its local position and rotation under
 * the map copy the player's pose expressed in the level's local space, so the map reproduces the
 * level at the map's scale. Initialize stores the player, creates a billboard whose UI for every
 * player is told which player this marker shows, and subscribes to respawns; OnDestroy releases
 * the billboard and unsubscribes.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace World.LevelMap
{
    public class MapPlayer : MonoBehaviour
    {
        public Player Player { get; private set; }
        
        [SerializeField] private Transform billboard;
        [SerializeField] private AssetReference billboardUIAssetReference;
        private Transform _playerTransform;
        private Transform _levelTransform;
        private GenericBillboardController _billboardController;
        
        private void OnDestroy()
        {
            if (_billboardController)
            {
                _billboardController.ReleaseAll(false);
            }
            
            EventManager.Events.OnPlayerRespawn.RemoveListener(OnPlayerRespawn);
        }
        
        public void Initialize(Player player)
        {
            Player = player;
            _playerTransform = Player.transform;
            _levelTransform = Player.Level.transform;

            name = $"MapPlayer{Player.Index}";
            // Reset to one so the marker takes its scale only from the map parent.
            transform.localScale = Vector3.one;
            
            _billboardController = Instantiate(AssetManager.I.Assets.GenericBillboardController, billboard);
            _billboardController.Initialize(null, billboardUIAssetReference);
            
            SetupUI();
            
            EventManager.Events.OnPlayerRespawn.AddListener(OnPlayerRespawn);
        }

        private void SetupUI()
        {
            foreach (Player player in Player.Level.Players)
            {
                _billboardController.GetEntity(player, ui =>
                {
                    if (ui is not MapPlayerUI mapPlayerUI)
                        return;

                    mapPlayerUI.SetPlayer(Player);
                });
            }
        }

        private void OnPlayerRespawn(Player player)
        {
            // Respawn events arrive for all players. Only this marker's player triggers an
            // unsmoothed snap, so a respawn teleport is not eased across the map.
            if (Player != player) return;

            UpdateMapPlayer();
        }

        public void UpdateMapPlayer(bool smooth = false)
        {
            UpdateLocation(smooth);
        }

        private void UpdateLocation(bool smooth = false)
        {
            // Converts the player's world position into level-local space and uses it as the local
            // position under the map. A level-local x of 10 on a map scaled 0.425 lands 4.25 units
            // from the map origin.
            Vector3 position = _levelTransform.InverseTransformPoint(_playerTransform.position);

            if (smooth)
            {
                // Vector3.Slerp clamps its factor to 0..1. With FollowSpeed 5 at 0.02 s per frame,
                // the marker closes a tenth of the remaining gap each frame.
                transform.localPosition = Vector3.Slerp(transform.localPosition, position, Player.Movement.MovementData.FollowSpeed * Time.deltaTime);
            }
            else
            {
                transform.localPosition = position;
            }


            // Rotation always snaps, even when position is smoothed.
            transform.localRotation = Quaternion.Inverse(_levelTransform.rotation) * _playerTransform.rotation;
        }
    }
}
