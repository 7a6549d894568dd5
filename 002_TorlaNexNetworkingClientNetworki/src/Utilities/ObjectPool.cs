using System.Collections.Generic;

namespace TorlaNex.Utilities
{
	/// <summary>
	/// A shared pool of reusable objects per type.
	/// </summary>
	public static class ObjectPool<T> where T : class, new()
	{
		private static readonly Stack<T> pool = new Stack<T>();

		/// <summary>
		/// Takes an object from the pool; when it is empty, a new one is made if create is set.
		/// </summary>
		public static T Get(bool create)
		{
			lock (pool)
			{
				if (pool.Count > 0)
				{
					return pool.Pop();
				}
			}
			return create ? new T() : null;
		}

		public static void Return(T item)
		{
			lock (pool)
			{
				pool.Push(item);
			}
		}
	}
}
