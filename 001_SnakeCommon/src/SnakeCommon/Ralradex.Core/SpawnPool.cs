/*
 * Reuses released instances from a hash set, removing an arbitrary one on Spawn, and builds a new
 * instance with the parameterless constructor when none are stored.
 */
using System.Collections.Generic;

namespace Ralradex.Core
{
	public class SpawnPool<T> where T : new()
	{
		private HashSet<T> pool = new HashSet<T>();

		public SpawnPool()
		{
		}

		public T Spawn()
		{
			if (pool.Count == 0)
			{
				return new T();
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
	}
}
