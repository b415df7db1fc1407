/*
 * Pooled armor piece that attaches to a pawn's chest or head point and shows or hides itself
 * through animator triggers and a Visible flag. Initialize stores its prefab and data, forces it
 * hidden without animation and resets its local transform. OnReturn forces it hidden again, and
 * disabling the object hands it back to the pool under the stored prefab.
 */
using UnityEngine;

public class Armor : MonoBehaviour, IPoolable
{
    [SerializeField] private ArmorData armorData;

    [Space]
    [SerializeField] private Animator animator;
    
    private bool _initialized;
    private bool _active;
    
    public Armor ArmorPrefab { get; private set; }
    
    public ArmorData ArmorData => armorData;
    
    public void OnSpawn()
    {
    }

    public void OnReturn() 
    {
        if (!_initialized) return;
        _initialized = false;
        Toggle(false, false, true);
    }
    
    private void OnDisable()
    {
        PoolManager.Return(ArmorPrefab, this);
    }
    
    public void Initialize(Pawn pawn, ArmorData data, Armor armorPrefab)
    {
        ArmorPrefab = armorPrefab;
        armorData = data;
        // Forced so the hidden state is applied even when _active already reads false.
        Toggle(false, false, true);

        switch (armorData.Type)
        {
            case ArmorType.Chestplate:
                transform.SetParent(pawn.Skin.ChestPoint);
                break;
            case ArmorType.Helmet:
                transform.SetParent(pawn.Skin.HeadPoint);
                break;
            // Other armor types keep whatever parent they already have.
            default:
                break;
        }
        
        transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        transform.localScale = Vector3.one;
        
        _initialized = true;
    }

    public void Toggle(bool enable, bool animate = true, bool force = false)
    {
        // Repeated calls with the same state are skipped unless force is set.
        if (_active == enable && !force) return;
        _active = enable;

        if (enable)
        {
            // _active is recorded first, so on an inactive object the new state is kept but the
            // animator is left untouched.
            if (!gameObject.activeInHierarchy) return;
            
            if (animate)
                animator.SetTrigger(AnimHash.Appear);
            animator.SetBool(AnimHash.Visible, true);
        } else
        {
            if (!gameObject.activeInHierarchy) return;
            
            if (animate)
                animator.SetTrigger(AnimHash.Disappear);
            animator.SetBool(AnimHash.Visible, false);
        }
    }
}
