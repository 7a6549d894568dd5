/*
 * Defines a non-generic return point and a generic queue pool of IPoolable items. GetNext dequeues
 * items, skipping any that equal null, and calls OffPool on the one it returns. Return checks the
 * object's type, calls OnPool and queues it. An empty pool yields default(T) rather than creating
 * an item.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What a pooled item is given back to.
/// </summary>
public interface Pool
{
    void Return(object item);
}

public class Pool<T> : Pool where T : IPoolable
{
    public Queue<T> Pooled = new Queue<T>();

    public delegate T PoolCreate();

    public T GetNext()
    {
        T retItem = default(T);

        //Get Next fitting...
        if (Pooled.Count > 0)
        {
            do
            {
                retItem = Pooled.Dequeue();
            } while (retItem.Equals(null) && Pooled.Count>0);
        }

        //Ensure Valid
        if (retItem == null || retItem.Equals(null))
            return default(T);

        retItem.OffPool();
        return retItem;
    }

    public void Return(object item)
    {
        if (item is T)
        {
            T PoolItem = (T)item;
            if (PoolItem.IsPooled)
                Debug.LogError("Pushing Item that is pooled?");
            PoolItem.OnPool();
            Pooled.Enqueue((T)item);

            return;
        }
        // An object of the wrong type is logged and dropped, not queued.
        Debug.LogError("Bad Pooled item. Pooling "+item.GetType()+". Type of Pool: "+typeof(T));
        return;
    }
}
