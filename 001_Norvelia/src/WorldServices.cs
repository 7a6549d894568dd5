using UnityEngine;

/// <summary>
/// Moves the path-finding grid along with its target and refreshes it where the world changed.
/// </summary>
public class ProceduralGridMover : MonoBehaviour
{
    public static ProceduralGridMover active;

    public Transform target;

    /// <summary>
    /// The areas refreshed since the grid last moved.
    /// </summary>
    public readonly System.Collections.Generic.List<Bounds> Refreshed = new System.Collections.Generic.List<Bounds>();

    private void Awake()
    {
        active = this;
    }

    public void RefreshNodesInBounds(Bounds bounds)
    {
        this.Refreshed.Add(bounds);
    }
}

/// <summary>
/// The bots' path finding: areas a building now blocks are taken out of it.
/// </summary>
public static class AIManager
{
    public static readonly System.Collections.Generic.List<Bounds> Blocked = new System.Collections.Generic.List<Bounds>();

    public static void ClearAstarBounds(Bounds bounds)
    {
        Blocked.Add(bounds);
    }
}
