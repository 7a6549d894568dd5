/*
 * Moves pieces that have broken off a shattered object, using one scene object created on demand
 * to hold them. AddChunk switches a piece to dynamic rendering, recolors it, registers it and
 * marks it Free. Each frame, Update moves every registered piece by its velocity. A piece hit by a
 * tornado or coin-magnet collider is pulled and swirled toward that collider; any other piece
 * falls under its own gravity after its PhysicsWait delay. Pieces that drop far below the terrain
 * are collapsed and removed, and destroying the manager disables all pieces still held.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FreeChunkManager : MonoBehaviour
{
    private static FreeChunkManager _instance;

    /// <summary>
    /// Creates the manager on first access. Unity's == null is also true for a destroyed object, so
    /// a new manager is made after the old one is gone. RemoveChunk goes through this getter too,
    /// so it can create a manager.
    /// </summary>
    public static FreeChunkManager instance
    {
        get
        {
            if (_instance == null)
            {
                var obj = new GameObject("FreeChunkManager");
                _instance = obj.AddComponent<FreeChunkManager>();
            }
            return _instance;
        }
    }

    public List<Shatter.Definition.NodeInfo> Detached = new List<Shatter.Definition.NodeInfo>();
    Shatter.Definition.NodeInfo Current;
    Vector4 physics;


    public static void AddChunk(Shatter.Definition.Instance Recolorer, int index, Shatter.Definition.NodeInfo chunk)
    {
        if (instance != null)
        {
            chunk.enabled = false;
            chunk.renderer = Shatter.Renderer.Dynamic;
            chunk.enabled = true;

            chunk.UpdateColors(Recolorer.CreatedWithColors, Recolorer.Base.ChunkReferences[index].Instance.Colors);
            instance.Detached.Add(chunk);
            chunk.mExistance = Shatter.Definition.NodeInfo.Existance.Free;
        }
    }

    public static void RemoveChunk(Shatter.Definition.NodeInfo chunk)
    {
        instance?.Detached.Remove(chunk);
    }

    void OnDestroy()
    {
        foreach(var info in Detached)
        {
            info.enabled = false;
        }
        Detached.Clear();
    }

    void Update()
    {
        // The loop runs backwards so that RemoveAt(c) does not shift a piece that has not yet been
        // visited into the current slot.
        for (int c = Detached.Count - 1; c >= 0; c--)
        {
            Current = Detached[c];

            if (!Current.enabled) { Detached.RemoveAt(c); continue; }

            Current.LifeTime += TimeController.GameTime;

            // A waiting piece does not move. A collision with a source ends the wait at once, even
            // if PhysicsWait is still above zero.
            if(Current.PhysicsWait > 0 && Current.LastCollision.Source == null)    
            {
                Current.PhysicsWait -= TimeController.GameTime;
            }
            else
            {
                Shatter.Collision.ColliderType Blockers = Shatter.Collision.ColliderType.Tornado | Shatter.Collision.ColliderType.CoinMagnet;
                if (Current.LastCollision.Source != null && (Current.LastCollision.CollideType & Blockers) != 0)
                {
                    // The target moves from the piece toward the collider's position (in this
                    // manager's local space) as LifeTime grows, and reaches it at LifeTime 3. diff
                    // is this frame's step. Adding the cross product with up turns the step
                    // sideways. Example: diff along +X gives (1,0,0) + (0,0,1), so the piece moves
                    // at 45 degrees toward +Z and orbits as it closes in.
                    Vector3 start = Shatter.Extentions.GetPosition(Current.World), 
                            end = transform.InverseTransformPoint(Current.LastCollision.Source.position),
                            diff = Vector3.Lerp(start, end, Current.LifeTime / 3) - start;

                    var grav = (diff.normalized + Vector3.Cross(diff.normalized, Vector3.up)).normalized * diff.magnitude;

                    Current.Velocity = grav / Mathf.Max(TimeController.GameTime, 0.000001f);
                }
                else
                {
                    // Gravity is applied along +Y, so the sign of the piece's gravity value sets
                    // which way it falls.
                    Current.Velocity += Vector3.up * Current.gravity * TimeController.GameTime;
                }

                physics = Current.World.GetColumn(3);
                physics += (Vector4)(Current.Velocity * TimeController.GameTime);

                // Terrain height is sampled at the manager's own position, not at the piece. Once
                // a piece is more than 50 units below that height, it is scaled to zero, disabled
                // and dropped from the list.
                if (Generator.active != null && Generator.active.getHeight(transform.position) > physics.y + 50)
                {
                    Current.World *= Matrix4x4.Scale(Vector3.zero);
                    Current.enabled = false;
                    Current.UpdateVerts();
                    Detached.RemoveAt(c);
                    continue;
                }
                // Rebuilds the matrix from the new position, keeps the current scale, and adds
                // RotationVelocity times 20 degrees per second of game time to the rotation.
                Current.World.SetTRS((Vector3)physics, Current.World.rotation * Quaternion.Euler(Current.RotationVelocity * TimeController.GameTime * 20.0f), Current.World.lossyScale);
                Current.UpdateVerts();
            }
        }
    }
}
