/*
 * Pools objects by prefab GameObject. Spawn finds or creates the prefab's Pool<T> through
 * Validate, then takes an inactive instance, growing the pool when none are left. Return gives an
 * instance back to its prefab's pool, or destroys it when no pool exists. Each pool deactivates
 * returned objects at once and moves them under the holder transform set by Initialize at the end
 * of the frame. CleanPools destroys inactive objects idle past their deadline, and ResetPools
 * returns every active object.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.Assertions;
using System;

public static class PoolManager
{
	/// <summary>
	/// Values are Pool&lt;T&gt; with differing T, so they are stored as object and cast back with
	/// as.
	/// </summary>
	private static readonly Dictionary<GameObject, object> _pools = new Dictionary<GameObject, object>();
	private static Transform _poolHolder;

	public static void Initialize(Transform poolTransform)
	{
		_poolHolder = poolTransform;
	}


	/// <summary>
	/// sizeInitial, sizeMin and destroyObjectsAfterDelay only matter the first time a prefab is
	/// seen; later calls reuse the existing pool.
	/// </summary>
	public static T Spawn<T>(T prefab, int sizeInitial = 1, int sizeIncreaseStep = 1, int sizeMin = 0, bool activate = true, bool destroyObjectsAfterDelay = true) where T : UnityEngine.Object
	{
		var pool = Validate(prefab, sizeInitial, sizeMin, destroyObjectsAfterDelay);
		return pool.GetObject(sizeIncreaseStep, activate);
	}

	public static void Return<T>(T prefab, T poolObject) where T : UnityEngine.Object
	{
		if (prefab == null || poolObject == null)
		{
			return;
		}

		var key = prefab.GetGameObject();
		if (_pools.ContainsKey(key))
		{
			var pool = _pools[key] as Pool<T>;
			pool.ReturnObject(poolObject);
		}
		else
		{
			Debug.LogWarning($"Pool not found for prefab ({prefab})", poolObject);
			UnityEngine.Object.Destroy(poolObject.GetGameObject());
		}
	}



	public static Pool<T> Validate<T>(T prefab, int sizeInitial, int sizeMin = 0, bool destroyObjectsAfterDelay = true) where T : UnityEngine.Object
	{
		GameObject key = prefab.GetGameObject();

		if (_pools.TryGetValue(key, out var value))
		{
			return value as Pool<T>;
		}

		_pools.Add(key, new Pool<T>(prefab, sizeMin, destroyObjectsAfterDelay));
		var pool = _pools[key] as Pool<T>;
		pool.Initialize(pool, sizeInitial);
		return pool;
	}

	public static void ResetPools()
	{
		// Keys whose GameObject was destroyed compare equal to null under Unity's == overload, so
		// their pools are dropped first; ToArray avoids changing the dictionary while enumerating
		// it.
		foreach (var key in _pools.Keys.Where(key => key == null).ToArray())
		{
			_pools.Remove(key);
		}

		foreach (var val in _pools)
		{
			(val.Value as GenericPool).ResetPool();
		}
	}

	public static void CleanPools(bool hard = false)
	{
		foreach (var val in _pools)
		{
			(val.Value as GenericPool).CleanPool(hard);
		}
	}



	[System.Serializable]
	public class Pool<T> : GenericPool where T : UnityEngine.Object
	{
		/// <summary>
		/// Seconds an inactive object must sit before CleanPool may destroy it.
		/// </summary>
		private const float DestroyDelay = 20f;
		private readonly bool _destroyDelayEnabled;

		#region Constructors
		public Pool(T prefab, int minObjects, bool destroyObjectsAfterDelay)
		{
			Prefab = prefab;
			SizeMin = minObjects;
			_destroyDelayEnabled = destroyObjectsAfterDelay;
		}
		#endregion

		#region Properties
		public int ObjectCount
		{
			get { return ActiveObjects.Count + InactiveObjects.Count; }
		}

		public T Prefab { get; private set; }
		public int SizeMin { get; private set; }
		public List<T> ActiveObjects { get; private set; } = new List<T>();
		/// <summary>
		/// Each entry stores the time after which it may be destroyed, set to Time.time + 20
		/// whenever the object becomes inactive.
		/// </summary>
		public List<(T poolObject, float destroyTime)> InactiveObjects { get; private set; } = new List<(T, float)>();
		/// <summary>
		/// Objects returned but not yet reparented; it blocks a second return in the same frame and
		/// lets a quick respawn cancel the pending reparent.
		/// </summary>
		private readonly HashSet<UnityEngine.Object> _objectsBeingReturned = new HashSet<UnityEngine.Object>();
		/// <summary>
		/// Set by Initialize; every list access goes through it, so Initialize must run before any
		/// other method.
		/// </summary>
		private Pool<T> I { get; set; }
		#endregion


		#region Methods
		public void Initialize(Pool<T> instance, int sizeInitial)
		{
			I = instance;
			I.IncreasePoolSize(sizeInitial);
		}

		public void IncreasePoolSize(int amount)
		{
			for (int i = 0; i < amount; i++)
			{
				T poolObject = UnityEngine.Object.Instantiate(Prefab, PoolManager._poolHolder);
				poolObject.GetGameObject().SetActive(false);
				I.InactiveObjects.Add((poolObject, Time.time + DestroyDelay));
			}
		}

		/// <summary>
		/// Takes the last inactive entry, which is the most recently returned one. If the list is
		/// empty it first grows by sizeIncreaseStep. An entry whose object was destroyed is removed
		/// and the method calls itself again.
		/// </summary>
		public T GetObject(int sizeIncreaseStep, bool activate = true)
		{
			if (I.InactiveObjects.Count == 0)
			{
				I.IncreasePoolSize(sizeIncreaseStep);
			}

			int index = I.InactiveObjects.Count - 1;
			T poolObject = I.InactiveObjects[index].poolObject;

			GameObject obj = poolObject.GetGameObject();

			if (!obj)
			{
				I.InactiveObjects.RemoveAt(index);
				return GetObject(sizeIncreaseStep, activate);
			}

			if (activate)
			{
				obj.SetActive(true);
			}

			// Cancels a pending reparent from a recent return, so the end-of-frame coroutine
			// leaves this now-active object where it is.
			_objectsBeingReturned.Remove(poolObject);

			I.InactiveObjects.RemoveAt(index);
			I.ActiveObjects.Add(poolObject);
			
			if (obj.TryGetComponent(out IPoolable poolable))
			{
				poolable.OnSpawn();
			}

			return poolObject;
		}

		public void ReturnObject(T poolObject)
		{
			// HashSet.Add returns false when the object is already pending, so a repeat return
			// before the end of the frame is ignored.
			if (!poolObject || !_objectsBeingReturned.Add(poolObject))
			{
				return;
			}

			// Only an object found in ActiveObjects goes through Return; the search runs from the
			// end and stops at the first match.
			for (var i = I.ActiveObjects.Count - 1; i >= 0; i--)
			{
#pragma warning disable
				if (I.ActiveObjects[i] == poolObject)
#pragma warning restore
				{
					I.ActiveObjects.RemoveAt(i);
					Return(poolObject);
					break;
				}
			}
		}

		private void Return(T poolObject)
		{
			I.InactiveObjects.Add((poolObject, Time.time + DestroyDelay));
			GameObject poolGameObject = poolObject.GetGameObject();
			poolGameObject.SetActive(false);

			if (poolGameObject.TryGetComponent(out IPoolable poolable))
			{
				poolable.OnReturn();
			}

			// Reparenting is deferred to the end of the frame through a coroutine on GameManager;
			// without a GameManager the object keeps its parent and stays in the pending set.
			if (GameManager.I)
			{
				GameManager.I.StartCoroutine(MoveObject());
			}

			IEnumerator MoveObject()
			{
				yield return new WaitForEndOfFrame();
				// Skips objects respawned in the meantime, because GetObject removed them from the
				// set, and objects already destroyed.
				if (!I._objectsBeingReturned.Remove(poolObject) || !poolGameObject)
				{
					yield break;
				}

				poolGameObject.transform.SetParent(PoolManager._poolHolder);
			}
		}

		/// <summary>
		/// Iterates backwards because ReturnObject removes entries from ActiveObjects.
		/// </summary>
		public override void ResetPool()
		{
			for (int i = I.ActiveObjects.Count - 1; i >= 0; i--)
			{
				ReturnObject(I.ActiveObjects[i]);
			}
		}

		/// <summary>
		/// Destroys expired inactive objects from the end of the list while the count exceeds
		/// SizeMin, or regardless of SizeMin when hard is set. For example, SizeMin 2 with 5
		/// expired objects destroys three, leaving 2. Nothing alive is destroyed when the destroy
		/// delay is off, but entries for already-destroyed objects are always dropped, and hard
		/// also prunes destroyed active entries.
		/// </summary>
		public override void CleanPool(bool hard)
		{
			for (int i = I.InactiveObjects.Count - 1; i >= 0; i--)
			{
				(T poolObject, float destroyTime) obj = I.InactiveObjects[i];

				if (!obj.poolObject)
				{
					I.InactiveObjects.RemoveAt(i);
					continue;
				}

				if (hard || I.InactiveObjects.Count > SizeMin)
				{
					if (_destroyDelayEnabled && Time.time > obj.destroyTime)
					{
						I.InactiveObjects.RemoveAt(i);
						UnityEngine.Object.Destroy(obj.poolObject.GetGameObject());
					}
				}
			}

			if (!hard)
			{
				return;
			}

			for (int i = I.ActiveObjects.Count - 1; i >= 0; i--)
			{
				if (!I.ActiveObjects[i])
				{
					I.ActiveObjects.RemoveAt(i);
				}
			}

		}
		#endregion
	}

	public abstract class GenericPool
	{
		public abstract void ResetPool();
		public abstract void CleanPool(bool hard);
	}
}
