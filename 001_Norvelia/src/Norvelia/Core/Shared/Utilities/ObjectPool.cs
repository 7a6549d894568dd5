using System.Collections.Generic;

namespace Norvelia.Core.Shared.Utilities
{
    /// <summary>
    /// An object that is told when it leaves and re-enters its pool.
    /// </summary>
    public interface IPooledObject
    {
        bool isPooled { get; set; }

        void OnPoppedFromPool();

        void OnPushedToPool();
    }

    /// <summary>
    /// A shared pool of reusable objects per type.
    /// </summary>
    public static class ObjectPool<T> where T : class, new()
    {
        private static readonly Stack<T> pool = new Stack<T>();

        /// <summary>
        /// Fills the pool up to the given number of objects.
        /// </summary>
        public static void InitPool(int count)
        {
            lock (pool)
            {
                while (pool.Count < count)
                {
                    Push(new T());
                }
            }
        }

        /// <summary>
        /// Takes an object from the pool; when it is empty, a new one is made if create is set.
        /// </summary>
        public static T Get(bool create)
        {
            T item = null;
            lock (pool)
            {
                if (pool.Count > 0)
                {
                    item = pool.Pop();
                }
            }
            if (item == null && create)
            {
                item = new T();
            }
            if (item is IPooledObject pooled)
            {
                pooled.isPooled = false;
                pooled.OnPoppedFromPool();
            }
            return item;
        }

        /// <summary>
        /// Puts an object back once; returning it again while it is pooled does nothing.
        /// </summary>
        public static void Return(T item)
        {
            lock (pool)
            {
                if (item is IPooledObject pooled && pooled.isPooled)
                {
                    return;
                }
                Push(item);
            }
        }

        private static void Push(T item)
        {
            if (item is IPooledObject pooled)
            {
                pooled.OnPushedToPool();
                pooled.isPooled = true;
            }
            pool.Push(item);
        }
    }

    /// <summary>
    /// A list that comes from a pool and goes back to it.
    /// </summary>
    public class PooledList<T> : List<T>
    {
        public static PooledList<T> Get(int capacity)
        {
            var list = ObjectPool<PooledList<T>>.Get(true);
            list.Capacity = System.Math.Max(list.Capacity, capacity);
            return list;
        }

        public void ReturnToPool()
        {
            this.Clear();
            ObjectPool<PooledList<T>>.Return(this);
        }
    }
}
