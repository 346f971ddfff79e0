using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Keeps instances of prefabs for reuse. GetInstance hands out an inactive pooled copy of the
	/// prefab (or a new one) and calls OnSpawn on its IPoolable components; PoolObject calls OnDespawn,
	/// deactivates the object and keeps it for the next GetInstance. Pooled objects whose IPoolable
	/// says shouldPersistInPool survive scene changes; the others go with the scene.
	/// </summary>
	public static class PoolManager
	{
		private static readonly Dictionary<GameObject, Stack<GameObject>> s_pools = new Dictionary<GameObject, Stack<GameObject>>();
		private static readonly Dictionary<GameObject, GameObject> s_instanceToPrefab = new Dictionary<GameObject, GameObject>();
		private static Transform s_persistentRoot;
		private static Transform s_sceneRoot;

		public static GameObject GetInstance(GameObject prefab)
		{
			if (prefab == null)
			{
				LogIt.Error("PoolManager", "Cannot GetInstance of a null prefab");
				return null;
			}

			GameObject instance = null;
			Stack<GameObject> pool;
			if (s_pools.TryGetValue(prefab, out pool))
			{
				while (pool.Count > 0 && instance == null)
				{
					GameObject candidate = pool.Pop();
					if (candidate != null)
					{
						instance = candidate;
					}
					else
					{
						s_instanceToPrefab.Remove(candidate);
					}
				}
			}

			if (instance != null)
			{
				instance.transform.SetParent(null, false);
				instance.SetActive(true);
			}
			else
			{
				instance = Object.Instantiate(prefab);
				instance.name = prefab.name;
				instance.SetActive(true);
				s_instanceToPrefab[instance] = prefab;
			}

			foreach (IPoolable poolable in instance.GetComponentsInChildren<IPoolable>(true))
			{
				poolable.prefab = prefab;
				poolable.OnSpawn();
			}
			return instance;
		}

		/// <summary>
		/// Returns an object to its pool. An object that did not come from GetInstance is destroyed.
		/// </summary>
		public static void PoolObject(GameObject instance)
		{
			if (instance == null)
			{
				return;
			}

			GameObject prefab;
			if (!s_instanceToPrefab.TryGetValue(instance, out prefab) || prefab == null)
			{
				s_instanceToPrefab.Remove(instance);
				Object.Destroy(instance);
				return;
			}

			Stack<GameObject> pool;
			if (!s_pools.TryGetValue(prefab, out pool))
			{
				pool = new Stack<GameObject>();
				s_pools.Add(prefab, pool);
			}
			if (pool.Contains(instance))
			{
				return;
			}

			bool persist = false;
			foreach (IPoolable poolable in instance.GetComponentsInChildren<IPoolable>(true))
			{
				poolable.OnDespawn();
				persist |= poolable.shouldPersistInPool;
			}

			instance.SetActive(false);
			instance.transform.SetParent(persist ? GetPersistentRoot() : GetSceneRoot(), false);
			pool.Push(instance);
		}

		public static void PoolObject(Component component)
		{
			if (component == null)
			{
				return;
			}
			PoolObject(component.gameObject);
		}

		private static Transform GetPersistentRoot()
		{
			if (s_persistentRoot == null)
			{
				GameObject root = new GameObject("PoolManager (persistent)");
				Object.DontDestroyOnLoad(root);
				s_persistentRoot = root.transform;
			}
			return s_persistentRoot;
		}

		private static Transform GetSceneRoot()
		{
			if (s_sceneRoot == null)
			{
				s_sceneRoot = new GameObject("PoolManager").transform;
			}
			return s_sceneRoot;
		}
	}
}
