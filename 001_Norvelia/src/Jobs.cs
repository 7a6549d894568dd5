using System.Collections.Generic;
using UnityEngine;

namespace Jobs
{
    public static class Manager
    {
        /// <summary>
        /// The ranged items: each frame every item that reports a change of range is toggled.
        /// </summary>
        public static class CreateOnRangeJob
        {
            private static readonly LinkedList<ICreateOnRange> items = new LinkedList<ICreateOnRange>();
            private static GameObject pump;

            public static LinkedListNode<ICreateOnRange> Add(ICreateOnRange item)
            {
                if (pump == null)
                {
                    pump = new GameObject("Create On Range Job");
                    pump.hideFlags = HideFlags.DontSave;
                    Object.DontDestroyOnLoad(pump);
                    pump.AddComponent<Pump>();
                }
                return items.AddLast(item);
            }

            public static void Remove(LinkedListNode<ICreateOnRange> node)
            {
                if (node != null && node.List == items)
                {
                    items.Remove(node);
                }
            }

            private class Pump : MonoBehaviour
            {
                private void Update()
                {
                    for (var node = items.First; node != null;)
                    {
                        var next = node.Next;
                        if (node.Value.CheckToggle())
                        {
                            node.Value.DoToggle();
                        }
                        node = next;
                    }
                }
            }
        }
    }
}

/// <summary>
/// Tells its listeners each frame.
/// </summary>
public class SubscribeEvents : MonoBehaviour
{
    public event System.Action Event_OnUpdate;

    private void Update()
    {
        this.Event_OnUpdate?.Invoke();
    }
}

/// <summary>
/// A script that receives messages: its messenger hears events sent to its object, and those sent
/// in range while it is enabled.
/// </summary>
public class MonoMessenger : MonoBehaviour, IMessenger
{
    private Messenger _messenger;

    public Vector3 position => this.transform.position;

    public Messenger messenger => this._messenger ?? (this._messenger = new Messenger(this));

    protected virtual void OnEnable()
    {
        this.messenger.OnEnable();
    }

    protected virtual void OnDisable()
    {
        this.messenger.OnDisable();
    }
}

/// <summary>
/// Helpers for bounds, particles and gizmos.
/// </summary>
public static class Rampage_Tools
{
    /// <summary>
    /// The world box around the eight corners of a local box.
    /// </summary>
    public static Bounds LocalBoundsToWorld(Bounds local, Matrix4x4 world)
    {
        var result = new Bounds(world.MultiplyPoint3x4(local.min), Vector3.zero);
        for (int i = 1; i < 8; i++)
        {
            var corner = new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z);
            result.Encapsulate(world.MultiplyPoint3x4(corner));
        }
        return result;
    }

    public static Bounds LocalBoundsToWorld(Bounds local, Transform transform)
    {
        return LocalBoundsToWorld(local, transform.localToWorldMatrix);
    }

    /// <summary>
    /// A particle effect by name from the asset catalog, or null where its art is missing.
    /// </summary>
    public static GameObject SpawnParticle(string name, Vector3 position, Quaternion rotation)
    {
        var particle = AssetCatalog.Instantiate(name, position);
        if (particle != null)
        {
            particle.transform.rotation = rotation;
        }
        return particle;
    }

    public static void DrawBoundsGizmo(Bounds bounds, Color color)
    {
        Gizmos.color = color;
        Gizmos.DrawWireCube(bounds.center, bounds.size);
    }
}
