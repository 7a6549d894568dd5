using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The patrol network of a scene: nodes joined by links that walkers follow.
/// </summary>
public class PatrolManager : MonoBehaviour
{
    public enum TraverseType
    {
        All
    }

    public static PatrolManager instance;

    public List<PNode> nodes = new List<PNode>();

    private void Awake()
    {
        instance = this;
    }

    public PNode GetClosestNode(Vector3 position, TraverseType type)
    {
        return this.nodes.Where(n => n.links.Count > 0).OrderBy(n => (n.pos - position).sqrMagnitude).FirstOrDefault();
    }
}

public class PNode
{
    public Vector3 pos;
    public List<PLink> links = new List<PLink>();

    /// <summary>
    /// A link onwards, at random, other than the one arrived by unless it is the only one.
    /// </summary>
    public PLink GetNext(PatrolManager.TraverseType type, PLink arrivedBy = null)
    {
        var onwards = this.links.Where(l => l != arrivedBy).ToList();
        return onwards.Count == 0 ? arrivedBy : onwards[Random.Range(0, onwards.Count)];
    }
}

public class PLink
{
    public PNode A;
    public PNode B;

    /// <summary>
    /// Joins two nodes both ways.
    /// </summary>
    public PLink(PNode a, PNode b)
    {
        this.A = a;
        this.B = b;
        a.links.Add(this);
        b.links.Add(this);
    }

    /// <summary>
    /// The points from one end to the other; the start itself only when includeStart is set.
    /// </summary>
    public IEnumerable<Vector3> GeneratePath(PNode from, bool includeStart)
    {
        if (includeStart)
        {
            yield return from.pos;
        }
        yield return from == this.A ? this.B.pos : this.A.pos;
    }
}
