/*
 * Closes a pooled chest: Hide stores the prefab and triggers the close animation, and the
 * animator's "Disable" event returns this instance to the pool under that prefab.
 */
using UnityEngine;

public class WorldChest : MonoBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private AnimatorEventHandler animatorEventHandler;

    private WorldChest prefab;
    
    public void Awake()
    {
        animatorEventHandler.AddCustomEvent("Disable", DisableObject);
    }

    public void Hide(WorldChest prefab)
    {
        this.prefab = prefab;
        animator.SetTrigger(AnimHash.Close);
    }
    
    private void DisableObject()
    {
        PoolManager.Return(prefab, this);
    }
}
