/*
 * Base IPoolable that records whether it sits in a pool. PoolObject hands it to OwningPool, which
 * must be set first. Subclasses override the push and pop hooks, which run after IsPooled changes.
 */
using UnityEngine;

public class PoolItem : IPoolable
{
    public Pool OwningPool { get; set; }
    public bool IsPooled { get; private set; }

    public void PoolObject()
    {
        OwningPool.Return(this);
    }

    public void OffPool()
    {
        IsPooled = false;
        OnPopFromPool();
    }

    public void OnPool()
    {
        IsPooled = true;
        OnPushToPool();
    }

    public virtual void OnPushToPool() { }
    public virtual void OnPopFromPool() { }

}
