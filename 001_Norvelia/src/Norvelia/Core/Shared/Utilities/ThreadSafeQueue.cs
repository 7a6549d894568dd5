namespace Norvelia.Core.Shared.Utilities
{
    /// <summary>
    /// The networking library's queue, with the locked Count and Enqueue the SDK uses.
    /// </summary>
    public class ThreadSafeQueue<T> : TorlaNex.Utilities.ThreadSafeQueue<T>
    {
        public int CountSafe
        {
            get
            {
                lock (this)
                {
                    return this.Count;
                }
            }
        }

        public void EnqueueSafe(T item)
        {
            lock (this)
            {
                this.Enqueue(item);
            }
        }
    }
}
