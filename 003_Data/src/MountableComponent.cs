/*
 * Base for the parts driven by a Mountable: Initialize stores the level and the owning mount,
 * while Setup and the per-frame hooks do nothing unless a subclass overrides them.
 */
using UnityEngine;

public abstract class MountableComponent : MonoBehaviour
{
    /// <summary>
    /// Reads through Mountable, so it works only after Initialize has run.
    /// </summary>
    protected MountableData MountableData => Mountable.MountableData;
    protected Mountable Mountable { get; private set; }
    protected Level Level { get; set; }

    #region Interface
    public virtual void Initialize(Level level, Mountable mountable)
    {
        Level = level;
        Mountable = mountable;
    }

    public virtual void Setup()
    {
    }

    public virtual void OnUpdate(float deltaTime, params bool[] args)
    {
    }

    public virtual void OnLateUpdate(float deltaTime, params bool[] args)
    {
    }

    public virtual void OnFixedUpdate(float fixedDeltaTime, params bool[] args)
    {
    }
    #endregion
}
