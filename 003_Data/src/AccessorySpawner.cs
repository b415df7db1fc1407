/*
 * Places a pooled copy of the main player's pawn skin at a fixed anchor point as a display figure,
 * and hands it back to the pool on Clear. Initialize asks the player data for the skin prefab
 * through a callback, so the spawn happens whenever that callback runs. Clear has nothing to
 * return until then.
 */
using UnityEngine;

public class AccessorySpawner : MonoBehaviour
{
    [Space]
    [SerializeField] private bool spawnPlayerPawnSkin;
    [SerializeField] private bool playSitingAnimation;
    
    [SerializeField] private Transform playerPawnSkinPoint;

    private PawnSkin _playerPawnSkinPrefab;
    private PawnSkin _playerPawnSkinInstance;
    
    public void Initialize(Level level)
    {
        if (!spawnPlayerPawnSkin) return;
        
        level.MainPlayer.Data.GetPawnSkinPrefab((skinPrefab) =>
        {
            _playerPawnSkinPrefab = skinPrefab;
            
            _playerPawnSkinInstance = PoolManager.Spawn(_playerPawnSkinPrefab);
            var playerTransform = _playerPawnSkinInstance.transform;
            // Turns off the copy's attackable colliders so the figure cannot be hit.
            _playerPawnSkinInstance.ToggleAttackableColliders(false);
            playerTransform.localScale = skinPrefab.transform.localScale;
            playerTransform.SetParent(playerPawnSkinPoint);
            // After parenting, the local position and rotation are zeroed so the figure sits
            // exactly on the anchor point.
            playerTransform.localPosition = Vector3.zero;
            playerTransform.localRotation = Quaternion.identity;
            
            if (playSitingAnimation)
                _playerPawnSkinInstance.Animator.SetBool(AnimHash.Siting, true);
        });
    }
    
    public void Clear()
    {
        if (_playerPawnSkinInstance == null) return;

        // Returns the instance under the same prefab it was spawned from, then drops both
        // references so a second Clear does nothing.
        PoolManager.Return(_playerPawnSkinPrefab, _playerPawnSkinInstance);
        _playerPawnSkinPrefab = null;
        _playerPawnSkinInstance = null;
    }
}
