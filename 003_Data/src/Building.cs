/*
 * Base level element for buildings. It carries a save index, a gib point, an optional billboard
 * and animator references, and implements the interaction interface with empty virtual hooks for
 * subclasses to override.
 */
using UnityEngine;

public class Building : LevelElement, ISavableElement, Interfaces.IInteractable
{
    [SerializeField] protected int elementIndex;
    
    [Header("Building")] 
    [SerializeField] protected Transform gibPoint;
    [SerializeField] protected Optional<Transform> billboard;

    [Space]
    [SerializeField] protected Animator animator;
    [SerializeField] protected AnimatorEventHandler animatorEventHandler;

    private Transform _cachedTransform;

    public int ElementIndex => elementIndex;
    public Transform GibPoint => gibPoint;
    public Animator Animator => animator;
    public AnimatorEventHandler AnimatorEventHandler => animatorEventHandler;
    public Optional<Transform> Billboard => billboard;
    
    public void SetElementIndex(int index)
    {
        elementIndex = index;
    }

    public override void Initialize(Level level, System.Action onInitialized = null)
    {
        _cachedTransform = transform;

        // Without an assigned gib point the building's own transform is used, so GibPoint is set
        // once Initialize has run.
        if (!gibPoint) gibPoint = _cachedTransform;
        // The base setup runs last, after the transform is cached and the gib point fallback is
        // applied.
        base.Initialize(level, onInitialized);
    }
    
    public virtual void OnInteractionEnter(Pawn pawn) { }
    public virtual void OnInteractionStay(Pawn pawn) { }
    public virtual void OnInteractionExit(Pawn pawn) { }
}
