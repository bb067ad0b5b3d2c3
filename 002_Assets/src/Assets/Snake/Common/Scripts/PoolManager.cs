using System.Collections.Generic;
using UnityEngine;
using Ralradex.Core;

// Keeps released instances of each prefab for reuse.
public class PoolManager : MonoBehaviour
{
	public static PoolManager instance { get; private set; }

	private Dictionary<GameObject, ObjectPool<Transform>> mPools = new Dictionary<GameObject, ObjectPool<Transform>>();

	public Transform GetNew(GameObject prefab)
	{
		ObjectPool<Transform> pool;
		Transform obj = null;

		if (mPools.TryGetValue(prefab, out pool))
			obj = pool.GetNew();

		if (obj == null)
			obj = Instantiate(prefab).transform;

		return obj;
	}

	public void Release(GameObject prefab, Transform obj)
	{
		if (obj == null)
			return;

		ObjectPool<Transform> pool;
		if (!mPools.TryGetValue(prefab, out pool))
		{
			pool = new ObjectPool<Transform>();
			mPools.Add(prefab, pool);
		}

		obj.gameObject.SetActive(false);
		obj.SetParent(transform, false);
		pool.Release(obj);
	}

	public void Clear()
	{
		foreach (ObjectPool<Transform> pool in mPools.Values)
		{
			pool.EnumerateInstances(obj =>
			{
				if (obj != null)
					Destroy(obj.gameObject);
			});
			pool.Clear();
		}

		mPools.Clear();
	}

	private void Awake()
	{
		instance = this;
	}
}
