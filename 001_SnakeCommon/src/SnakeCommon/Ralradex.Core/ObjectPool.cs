/*
 * Keeps released instances in a hash set; GetNew removes and returns an arbitrary one, and a
 * repeated Release of the same instance stores it only once.
 */
using System;
using System.Collections.Generic;

namespace Ralradex.Core
{
	public class ObjectPool<T>
	{
		private HashSet<T> pool = new HashSet<T>();

		public ObjectPool()
		{
		}

		public T GetNew()
		{
			if (pool.Count == 0)
			{
				// An empty pool yields the type's default, so callers must create instances
				// themselves.
				return default(T);
			}

			HashSet<T>.Enumerator iterator = pool.GetEnumerator();
			iterator.MoveNext();
			T instance = iterator.Current;
			pool.Remove(instance);
			return instance;
		}

		public void Release(T instance)
		{
			pool.Add(instance);
		}

		public void EnumerateInstances(Action<T> callback)
		{
			foreach (var instance in pool)
			{
				callback(instance);
			}
		}

		public void Clear()
		{
			pool.Clear();
		}
	}
}
