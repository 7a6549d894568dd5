/*
 * Keeps a queue of reusable Collider objects under one hidden "Collider Pool" GameObject, which
 * the static constructor creates. Claim takes a queued Collider if one exists. Otherwise it builds
 * a new GameObject with a Collider, parents it to the pool object, sets its layer and claims it.
 * Collider.Return reparents and deactivates the object, then calls Return here to queue it again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Shatter.Chunks.Collision
{
    public static class ColliderPool
    {
        public static GameObject Pooler;
        static Queue<Collider> Pool = new Queue<Collider>();

        static ColliderPool()
        {
            Pooler = new GameObject("Collider Pool");
            Pooler.hideFlags = HideFlags.DontSave;
            if (Application.isPlaying) GameObject.DontDestroyOnLoad(Pooler);
        }

        static Collider temp;
        public static Collider Claim(Matrix4x4 TRS, Bounds b)
        {
            if (Pool.Count > 0)
            {
                temp = Pool.Dequeue();
                temp.Claim(TRS, b);
                return temp;
            }

            GameObject pool = new GameObject("Collider");
            pool.hideFlags = HideFlags.DontSave;
            if (Application.isPlaying) GameObject.DontDestroyOnLoad(pool);

            pool.transform.parent = Pooler.transform;

            temp = pool.AddComponent<Collider>();
            temp.Claim(TRS, b);
            pool.layer = 23;

            return temp;
        }

        public static void Return(Collider c)
        {
            Pool.Enqueue(c);
        }

    }
}
