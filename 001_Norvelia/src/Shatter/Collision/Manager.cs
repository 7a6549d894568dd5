/*
 * Shares two lists, the registered colliders and the active buildings. A hidden Pump object, made
 * when the class is first used, tests them each frame. Each box of an enabled collider that has a
 * box list gets its centre worked out once, and that centre goes to every active building's
 * CheckCollision.
 */
namespace Shatter.Collision
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Each frame tests every box of every enabled collider against every active building.
    /// </summary>
    public static class Manager
    {
        public static List<ICollideWithShatter> Colliders = new List<ICollideWithShatter>();
        public static List<Shatter_COR> AllActive = new List<Shatter_COR>();

        public class Pump : MonoBehaviour
        {
            void Update()
            {
                for (int i = 0; i < Colliders.Count; i++)
                {
                    if (!Colliders[i].ColliderEnabled || Colliders[i].Colliders == null)
                        continue;
                    foreach (Args args in Colliders[i].Colliders)
                    {
                        Vector3 center = args.Center;
                        // Backwards, as a hit may end a building's activity.
                        for (int j = AllActive.Count - 1; j >= 0; j--)
                        {
                            // Checks the bound again in case the list has shrunk by more than the
                            // building just tested; a slot now past the end is skipped.
                            if (j < AllActive.Count)
                                AllActive[j].CheckCollision(args, center);
                        }
                    }
                }
            }
        }

        static Manager()
        {
            GameObject pump = new GameObject("Collision Pump");
            pump.hideFlags = HideFlags.DontSave;
            pump.AddComponent<Pump>();
            // Outside play mode the pump is only kept out of saved scenes by its hide flags.
            if (Application.isPlaying)
                GameObject.DontDestroyOnLoad(pump);
        }
    }
}
