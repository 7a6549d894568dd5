/*
 * Recycles Unity components of type T by keeping switched-off instances in a queue. The
 * constructor clones the prefab start times under the parent and queues each clone's T component,
 * switched off. PoolObject queues a component, broadcasts OnPool and switches it off. Next
 * dequeues a component, switches it on and broadcasts OffPool, or clones a fresh one when the
 * queue is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonoPool<T> where T : MonoBehaviour
{
    public Queue<T> _pool = new Queue<T>();

    private GameObject BaseResource;
    private Transform Parent;

    public MonoPool(GameObject Resource, int start, Transform parent = null)
    {
        //Prebuild Pool
        if (!Resource.GetComponentInChildren<T>())
        {
            // A prefab with no T component leaves BaseResource and Parent unset and prebuilds
            // nothing.
            return;
        }

        BaseResource = Resource;
        Parent = parent;
        for (int i = 0; i < start; i++)
        {
            var playgo = GameObject.Instantiate(BaseResource, Parent);
            // The component's own object is switched off, as PoolObject does, so Next switches
            // on the same object.
            var item = playgo.GetComponentInChildren<T>();
            item.gameObject.SetActive(false);
            _pool.Enqueue(item);
        }
    }

    public void PoolObject(T Object)
    {
        if (Object == null)
        {
            return;
        }

        _pool.Enqueue(Object);
        Object.BroadcastMessage("OnPool", SendMessageOptions.DontRequireReceiver);
        Object.gameObject.SetActive(false);
    }

    public T Next()
    {
        if (_pool.Count == 0)
            return GameObject.Instantiate(BaseResource, Parent).GetComponentInChildren<T>();

        T retItem = null;

        //Get Next fitting...
        while (retItem == null && _pool.Count > 0)
        {
            retItem = _pool.Dequeue();
        }

        //Ensure Valid
        if (retItem == null)
            return GameObject.Instantiate(BaseResource, Parent).GetComponentInChildren<T>();

        retItem.gameObject.SetActive(true);
        retItem.BroadcastMessage("OffPool", SendMessageOptions.DontRequireReceiver);
        return retItem;
    }
}
