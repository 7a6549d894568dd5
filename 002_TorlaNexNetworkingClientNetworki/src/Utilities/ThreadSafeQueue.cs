using System.Collections.Generic;

namespace TorlaNex.Utilities
{
	/// <summary>
	/// A queue whose Safe members lock it; Enqueue is for callers that hold the lock themselves.
	/// </summary>
	public class ThreadSafeQueue<T> : Queue<T>
	{
		public T DequeueSafe()
		{
			lock (this)
			{
				return this.Dequeue();
			}
		}
	}
}
