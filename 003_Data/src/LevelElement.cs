/*
 * Registers a component with a Level: Initialize stores the level and process manager and adds the
 * element, after which enable and disable add or remove it again.
 */
using System;
using Rennotra.ProcessManagement;
using UnityEngine;

public class LevelElement : MonoBehaviour, IExecutableElement
{
    public Level Level { get; protected set; }
    public bool Initialized { get; protected set; }
    public virtual int ExecutionOrder => 0;

    protected ProcessManager ProcessManager { get; private set; }

    public virtual void OnEnable()
    {
        // Before Initialize there is no Level, so enable and disable are ignored.
        if (!Initialized) return;
        Level.AddLevelElement(this);
    }

    public virtual void OnDisable()
    {
        if (!Initialized) return;
        Level.RemoveLevelElement(this);
    }

    public virtual void Initialize(Level level, Action onInitialized = null)
    {
        Level = level;
        ProcessManager = AssetManager.I.ProcessManager;

        level.AddLevelElement(this);

        Initialized = true;
        onInitialized?.Invoke();
    }
}
