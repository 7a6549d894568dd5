/*
 * Shows a Shatter definition through this object's mesh filter, in edit mode as well as in play.
 * Loading releases the current instance and claims a new one bound to the transform. It then
 * builds two node arrays: CurrentNodes, which TestTakeApart moves, and Original, which keeps the
 * reference positions. The mesh is refreshed every frame, and the instance is returned on disable
 * and claimed again on enable.
 */
using UnityEngine;
using Shatter;
[ExecuteInEditMode, RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class Viewer : MonoBehaviour
{
    Shatter.Definition Def;
    public Shatter.Definition.Instance Mesh;
    Shatter.ShatterInstance.NodeInfo[] CurrentNodes;
    Shatter.ShatterInstance.NodeInfo[] Original;
    public virtual void LoadBytes(byte[] stream, ref int index)
    {
        this.LoadDefinition(new Shatter.Definition(stream, ref index));
    }
    public void LoadDefinition(Shatter.Definition c)
    {
        Release();//release and delete references to the old object

        // Cleared before the null check so that loading null leaves the viewer empty.
        Def = null;
        if (c == null)
            return;//noting to do then, because the argument was null.
        Def = c;
        // Cleared so the claim below gets no nodes from the previous definition. The node arrays
        // are built afterwards because they come from the claimed Mesh.
        CurrentNodes = null;
        ClaimInstance();
        CurrentNodes = Mesh.CreateNodes();
        Original = Mesh.CreateNodes();
    }
    void Update()
    {
        if (Mesh != null)
            Mesh.UpdateMesh();
    }

    public void TestTakeApart(float r)
    {
        if (CurrentNodes != null && Mesh != null)
        {
            for (int i = 0; i < CurrentNodes.Length; i++)
            {
                Vector3 V = Original[i].TRS.MultiplyPoint3x4(Vector3.zero);
                // Pushes each node away from the local origin by a factor of 1 + 2r: a node at
                // (1,0,0) with r = 0.5 moves to (2,0,0), and r = 0 restores its original place.
                Vector3 H = V * (1 + r * 2);
                CurrentNodes[i].TRS.SetColumn(3, new Vector4(H.x,H.y,H.z,1));
                Mesh.UpdateChunk(i,CurrentNodes);
            }
            Mesh.UpdateMesh();
        }
    }
    void ClaimInstance()
    {
        Mesh = Def.Claim(this.transform, CurrentNodes);
        GetComponent<MeshFilter>().sharedMesh = Mesh.mesh;
    }
    private void OnDrawGizmosSelected()
    {
        if (CurrentNodes == null || Def == null)
            return;
        Color red = Gizmos.color;
        Gizmos.color = new Color(1, 0.5f, 1, 1);
        for (int i = 0; i < CurrentNodes.Length; i++)
        {
            Gizmos.DrawCube(this.transform.TransformPoint(CurrentNodes[i].TRS.MultiplyPoint3x4(Vector3.zero)), new Vector3(1, 1, 1));
        }
        Gizmos.color = Color.blue;
        Gizmos.DrawWireCube(this.transform.TransformPoint(Def.bounds.center), this.transform.TransformVector(Def.bounds.extents * 2));

        Gizmos.color = red;
    }
    void OnEnable()
    {
        Release();
        if (Def != null)
        {
            ClaimInstance();
        }
    }
    void OnDisable()
    {
        Release();
    }
    void Release()
    {
        // The filter is cleared before the instance is returned, so it never keeps a mesh that has
        // been handed back.
        GetComponent<MeshFilter>().sharedMesh = null;
        if (Mesh != null)
        {
            Mesh.Return();
            Mesh = null;
        }
    }

}
