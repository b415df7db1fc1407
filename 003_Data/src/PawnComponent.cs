/*
 * Base class for per-pawn behaviours. The pawn drives all of its lifecycle and update hooks.
 * Initialize must run first, since it sets the Pawn and ProcessManager that subclasses rely on.
 */
using Rennotra.ProcessManagement;
using UnityEngine;

public abstract class PawnComponent : MonoBehaviour
{

    public virtual int ExecutionOrder => 0;
    
    protected Pawn Pawn { get; private set; }

    public virtual void OnSpawn() { }
    public virtual void OnReturn() { }
    public virtual void OnEnable() { }
    
    public virtual void OnDisable() { }
    
    
    protected ProcessManager ProcessManager { get; private set; }
    
    /// <summary>
    /// Subclasses that override this must call the base method, or Pawn and ProcessManager stay
    /// unset.
    /// </summary>
    public virtual void Initialize(Pawn pawn)
    {
        Pawn = pawn;
        ProcessManager = AssetManager.I.ProcessManager;
    }
    
    public virtual void Setup()
    {
        
    }
    
    public virtual void OnUpdate(float deltaTime)
    {
        
    }
    
    public virtual void OnLateUpdate(float deltaTime)
    {
        
    }

    public virtual void OnFixedUpdate(float fixedDeltaTime)
    {
        
    }
    
    public virtual void OnDeath()
    {
        
    }
    
    public virtual void OnDespawn()
    {
        
    }

}
