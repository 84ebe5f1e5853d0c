// Stand-in for the asset-store pooling plug-in (PoolingSystem, InstantiateAPS/DestroyAPS): a small working pool.
using System.Collections.Generic;
using UnityEngine;

// The bool of InstantiateAPS and DestroyAPS means "pooled": false makes a fresh object / destroys it for good.
public class PoolingSystem : MonoBehaviour
{
	static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
	static readonly Dictionary<string, List<GameObject>> pools = new Dictionary<string, List<GameObject>>();
	static PoolingSystem instance;

	// Created on first use, on its own object that survives scene loads.
	public static PoolingSystem Instance
	{
		get
		{
			if (instance == null)
			{
				var go = new GameObject("PoolingSystem");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<PoolingSystem>();
			}
			return instance;
		}
	}

	// Host API: the prefab of an item type; it is marked as an asset here (no Resources.Register needed).
	public static void Register(string itemType, GameObject prefab)
	{
		prefab.asset = true;
		GameObject.Propagate(prefab);
		prefabs[itemType] = prefab;
	}

	// Always inactive, named by its item type: the caller fills it in, then SetActive(true) wakes it.
	public GameObject InstantiateAPS(string itemType, bool pooled = true)
	{
		if (pooled && pools.TryGetValue(itemType, out var pool))
			while (pool.Count > 0)
			{
				var g = pool[pool.Count - 1];
				pool.RemoveAt(pool.Count - 1);
				if (g != null && !g.destroyQueued && !g.activeSelf) return g;
			}
		if (!prefabs.TryGetValue(itemType, out var prefab))
		{
			Debug.LogError("PoolingSystem: no prefab registered for item type '" + itemType + "'.");
			return null;
		}
		var clone = InstantiateInactive(prefab);
		clone.name = itemType;
		return clone;
	}

	internal static void Return(GameObject gameObject)
	{
		gameObject.SetActive(false);
		if (!pools.TryGetValue(gameObject.name, out var pool)) pools[gameObject.name] = pool = new List<GameObject>();
		if (!pool.Contains(gameObject)) pool.Add(gameObject);
	}
}

public static class PoolingSystemExtensions
{
	// Pooled: deactivated and kept under its name, where it stays in the hierarchy (callers loop over its parent).
	public static void DestroyAPS(this GameObject gameObject, bool pooled = true)
	{
		if (gameObject == null) return;
		if (pooled) PoolingSystem.Return(gameObject);
		else Object.Destroy(gameObject);
	}
}
