/*
 * Spawns pooled copies of randomly chosen prefabs at spawn points on a timer, and returns each
 * copy to the pool objectLifetime seconds after it spawns. OnUpdate spawns only when
 * SpawnAvailable passes: the object is active, the component is enabled, every parent Construction
 * is completed, the spawner is initialized, and Time.time has reached spawnAvailableTime. Each
 * spawn produces either one object or one object per spawn point. When looping, the next spawn is
 * scheduled after a random cooldown; otherwise the spawner disables itself after the first spawn.
 */
using System.Collections.Generic;
using Rennotra.ProcessManagement;
using UnityEngine;
using System;

public class ObjectSpawner : LevelElement, IUpdate, IExecutableElement
{
    [SerializeField]
    private float objectLifetime = 5;
    [SerializeField]
    private bool looping;
    [SerializeField]
    private bool randomizeSpawnPoints;
    [SerializeField]
    private bool spawnAtAllPositions;
    [SerializeField]
    protected Transform spawnParent;
    [SerializeField]
    private GameObject[] spawnObjects;
    [SerializeField]
    private Transform[] spawnPoints;
    [SerializeField]
    private TriggerSoundHolder sound;
    [Tooltip("Delay before spawning first object")]
    [SerializeField]
    private RangeF delay;
    [Tooltip("Cooldown between spawning objects")]
    [SerializeField]
    private RangeF cooldown;

    [Space]
    [Tooltip("For Level Elements (pickups etc.) - NON PERFORMANT")]
    [SerializeField]
    private bool initializeOnSpawn;
   
    private Construction[] constructions = new Construction[0];

    protected float spawnAvailableTime;
    protected bool constructionsCompleted;

    private List<Transform> availableSpawnPoints = new List<Transform>();
    private int currentSpawnPoint;
    
    #region executable element functional

    /// <summary>
    /// Before Initialize this does nothing. On a later re-enable it restarts the initial delay and
    /// adds the spawner to the level again.
    /// </summary>
    public override void OnEnable()
    {
        if(!Initialized)
        {
            return;
        }
        SetAvailabilityCooldown(delay.GetRandom());
        Level.AddLevelElement(this);
    }

    #endregion

    public override void Initialize(Level level, Action onInitialized = null)
    {
        // Inactive parents are included. With no Constructions, the loop in CheckConstructions is
        // empty and spawning is allowed.
        constructions = GetComponentsInParent<Construction>(true);
       
        for(int i =0; i < constructions.Length; i++)
        {
            constructions[i].OnCompleted.AddListener(CheckConstructions);
        }

        CheckConstructions();

        // The first spawn comes no earlier than a random delay from this moment.
        SetAvailabilityCooldown(delay.GetRandom());

        // With no prefabs, Disable runs and base.Initialize is skipped, so Initialized stays
        // false.
        if(spawnObjects.Length == 0)
        {
            Disable();
            return;
        }
        
        base.Initialize(level, onInitialized);
    }

    #region element functional

    public virtual void OnUpdate(float deltaTime, bool force)
    {
        if(SpawnAvailable())
        {
            if (spawnAtAllPositions)
            {
                SpawnObjects(spawnParent);
            }
            else
            {
                SpawnObject(spawnParent);
            }
        }
    }

    /// <summary>
    /// Clearing Initialized keeps SpawnAvailable false, and it makes OnEnable return early until
    /// Initialize runs again.
    /// </summary>
    public void Disable()
    {
        OnDisable();
        enabled = false;
        gameObject.SetActive(false);
        Initialized = false;
    }

    /// <summary>
    /// Completion holds only if every Construction reports Completed; the first incomplete one sets
    /// the flag to false.
    /// </summary>
    private void CheckConstructions()
    {
        for(int i = 0; i < constructions.Length; i++)
        {
            if(!constructions[i].Completed)
            {
                constructionsCompleted = false;
                return;
            }
        }
        
        constructionsCompleted = true;
    }

    /// <summary>
    /// Stores an absolute time, not a countdown. For example, with Time.time at 10 and a cooldown
    /// of 2.5, spawning is allowed from 12.5.
    /// </summary>
    public void SetAvailabilityCooldown(float cooldown)
    {
        spawnAvailableTime = Time.time + cooldown;
    }
    
    #endregion

    public void SpawnObjectRemotely()
    {
        // Temporarily forces looping so a remote spawn does not disable the spawner, then restores
        // its previous value.
        bool wasLooping = looping;
        looping = true;
        SpawnObject(spawnParent);
        looping = wasLooping;
    }

    /// <summary>
    /// This bypasses SpawnAvailable. Because looping is forced on, it also pushes the next timed
    /// spawn back by a random cooldown.
    /// </summary>
    public void SpawnObjectsRemotely()
    {
        bool wasLooping = looping;
        looping = true;
        SpawnObjects(spawnParent);
        looping = wasLooping;
    }

    protected bool SpawnAvailable()
    {
        if(!gameObject.activeInHierarchy)
        {
            return false;
        }

        if(!enabled)
        {
            return false;
        }

        if(!constructionsCompleted)
        {
            return false;
        }

        if(!Initialized)
        {
            return false;
        }

        return (Time.time >= spawnAvailableTime);
    }

    /// <summary>
    /// Each spawn point gets its own random prefab, and the point is taken through GetSpawnPoint.
    /// With no spawn points nothing spawns, but the cooldown or Disable still applies.
    /// </summary>
    private void SpawnObjects(Transform parent)
    {
        for(int i = 0; i < spawnPoints.Length; i++)
        {
            GameObject prefab = GetSpawnObject();
            GameObject newGameObject = PoolManager.Spawn(prefab);
            Transform spawnPoint = GetSpawnPoint();

            newGameObject.transform.SetParent(parent);
            newGameObject.transform.position = spawnPoint.position;
            newGameObject.transform.rotation = spawnPoint.rotation;

            // The return to the pool is scheduled on LevelManager, so it still happens if this
            // spawner is disabled.
            LevelManager.I.StartDelayed(() =>
            {
                ReturnToPool(prefab, newGameObject);
            }, objectLifetime);

            if (initializeOnSpawn)
            {
                LevelElement element = newGameObject.GetComponent<LevelElement>();
                PhysicsObject physicsObject = newGameObject.GetComponentInChildren<PhysicsObject>(); 
                MovableObject movableObject = newGameObject.GetComponentInChildren<MovableObject>(); 
                
                if (element)
                {
                    element.Initialize(Level);
                }
                
                // The PhysicsObject is initialized only when a MovableObject is found as well.
                if (movableObject)
                {
                    physicsObject.Initialize(Level);
                    movableObject.Initialize(Level);
                }
            }
        }
        
        if(looping)
        {
            SetAvailabilityCooldown(cooldown.GetRandom());
        }
        else
        {
            Disable();
        }
    }

    protected virtual void SpawnObject(Transform parent)
    {
        GameObject prefab = GetSpawnObject();
        GameObject newGameObject = PoolManager.Spawn(prefab);
        Transform spawnPoint = GetSpawnPoint();

        if(sound)
        {
            sound.SpawnObjectSound(spawnPoint.position);
        }
        newGameObject.SetActive(true);
        newGameObject.transform.SetParent(parent);
        newGameObject.transform.position = spawnPoint.position;
        newGameObject.transform.rotation = spawnPoint.rotation;
        
        Rigidbody body = newGameObject.GetComponent<Rigidbody>();
        if (body)
        {
            // Clears any velocity the pooled object kept from its previous use.
            body.velocity = Vector3.zero;
        }

        // Scheduling or disabling happens before the return timer and the optional initialization.
        if (looping)
        {
            SetAvailabilityCooldown(cooldown.GetRandom());
        }
        else
        {
            Disable();
        }

        LevelManager.I.StartDelayed(() =>
        {
            ReturnToPool(prefab, newGameObject);
        }, objectLifetime);
        
        if (!initializeOnSpawn)
        {
            return;
        }
        LevelElement element = newGameObject.GetComponent<LevelElement>();
        PhysicsObject physicsObject = newGameObject.GetComponentInChildren<PhysicsObject>();
        MovableObject movableObject = newGameObject.GetComponentInChildren<MovableObject>();

        if (element)
        {
            element.Initialize(Level);
        }

        if (movableObject)
        {
            physicsObject.Initialize(Level);
            movableObject.Initialize(Level);
        }
    }

    private void ReturnToPool(GameObject prefab, GameObject pooledObject)
    {
        PoolManager.Return(prefab, pooledObject);
    }

    /// <summary>
    /// When randomized, points are drawn without replacement and the list refills once empty, so
    /// each point is used once per cycle. For example, with 3 points the first three draws cover
    /// all three in random order. A null entry, or no points at all, falls back to the spawner's
    /// own transform.
    /// </summary>
    private Transform GetSpawnPoint()
    {
        if(!spawnPoints.IsNullOrEmpty())
        {
            if(randomizeSpawnPoints)
            {
                if(availableSpawnPoints.IsNullOrEmpty())
                {
                    availableSpawnPoints = new List<Transform>(spawnPoints);
                }

                Transform result = availableSpawnPoints[UnityEngine.Random.Range(0, availableSpawnPoints.Count)];
                availableSpawnPoints.Remove(result);

                if(result)
                {
                    return result;
                }
            }
            else
            {
                // The counter only grows, and the modulo wraps it. For example, with 3 points the
                // indices run 0, 1, 2, 0.
                Transform result = spawnPoints[currentSpawnPoint++ % spawnPoints.Length];

                if(result)
                {
                    return result;
                }
            }
        }

        return transform;
    }

    private GameObject GetSpawnObject()
    {
        return spawnObjects.GetRandomOrDefault();
    }
}
