/*
 * Shows a shatterable object in the scene: it resolves a Definition through Reference, claims a
 * pooled Definition.Instance for its mesh and keeps one NodeInfo per chunk. Each frame it moves
 * detached chunks under gravity, tests the objects inside its trigger collider against the
 * attached chunks, and uploads changed vertices once. Update does nothing until Activate has set
 * Instance. Deactivate returns the instance but keeps Nodes, so a later Activate restores the
 * saved chunk matrices.
 */
namespace Shatter
{
    using Shatter.Chunks;
    using System.Collections.Generic;
    using UnityEngine;

    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(BoxCollider))]
    public class ShatterInstance : MonoBehaviour
    {
        public WeakReference Reference = new WeakReference();
        private Definition.Instance Instance;

        List<GameObject> CurrentInRange = new List<GameObject>();
		
        public ShatterInstance()
        {

        }
        #region Editor

        public void OnEnable()
        {
            // Outside play mode, enabling and disabling the component claims and returns the
            // instance so the editor shows the mesh; in play mode other callers must call Activate
            // and Deactivate.
            if (!Application.isPlaying)
                Activate();
        }

        public void OnDisable()
        {
            if (!Application.isPlaying)
                Deactivate();
        }

        public void Activate()
        {
            var d = WeakReference.getObject(Reference, Definition.Create);
            // An already active component, or a reference that does not resolve, returns without
            // claiming.
            if (Instance != null || d == null)
                return;

            // Nodes is null on first activation, so the instance starts at its chunks' start
            // positions; later activations restore the saved node matrices.
            Instance = d.Claim(transform, Nodes);

            GetComponent<MeshFilter>().sharedMesh = this.Instance.mesh;
            var bc = GetComponent<BoxCollider>();
            bc.isTrigger = true;
            bc.center = Instance.localBounds.center;
            // localBounds is twice the definition's size, so the trigger reaches one definition
            // extent past its bounds on each side.
            bc.size = Instance.localBounds.extents * 2;


            if (Nodes == null)
                Nodes = Instance.CreateNodes();
        }

        public void Deactivate()
        {
            if (Instance == null)
                return;


            // The instance goes back to the definition's pool with its mesh; Nodes stays for the
            // next Activate.
            Instance.Return();
            Instance = null;
            GetComponent<MeshFilter>().sharedMesh = null;

        }


        public class NodeInfo
        {
            public Matrix4x4 TRS;
            public Vector3 Velocity, RotationVelocity;
            public bool Attached = true;
            public bool Enabled = true;
        }
        NodeInfo[] Nodes;

        Vector3 physics;

        List<int> DetachedNodeIds = new List<int>();
        
        void Update()
        {
            // Detached chunks wait while the instance is deactivated.
            if (Instance != null && Nodes != null)
            {
                NodeInfo info;
                // Walks backwards so RemoveAt(i) does not skip the next entry.
                for (int i = DetachedNodeIds.Count - 1; i >= 0; i--)
                {
                    info = Nodes[DetachedNodeIds[i]];
                    if (info.Enabled && !info.Attached)
                    {
                        // Explicit Euler step: velocity gains gravity, then the node's translation
                        // moves by the new velocity.
                        info.Velocity += Physics.gravity * Time.deltaTime;
                        physics = info.TRS.GetColumn(3);
                        physics += info.Velocity * Time.deltaTime;
                        

                        // When the terrain height under the chunk is more than 50 above the chunk's
                        // world y, the chunk is collapsed, disabled and dropped from the list.
                        Vector3 world = transform.TransformPoint(physics);
                        if (Generator.active.getHeight(world) > world.y + 50)
                        {
                            info.TRS *= Matrix4x4.Scale(Vector3.zero);
                            info.Enabled = false;
                            Instance.UpdateChunk(DetachedNodeIds[i], Nodes);
                            DetachedNodeIds.RemoveAt(i);
                        }
                        else
                        {
                            info.TRS.SetColumn(3, physics);
                            // Spins about the node's local axes by RotationVelocity × 20 degrees
                            // per second.
                            info.TRS *= Matrix4x4.Rotate(Quaternion.Euler(info.RotationVelocity * Time.deltaTime * 20));
                            Instance.UpdateChunk(DetachedNodeIds[i], Nodes);
                        }
                    }
                    else
                    {
                        // Nodes that are attached again or disabled leave the list.
                        DetachedNodeIds.RemoveAt(i);
                    }
                }
            }

            if (Instance != null && Nodes != null)
            {
                Matrix4x4 trans = this.transform.localToWorldMatrix;

                for (int i = 0; i < CurrentInRange.Count; i++)
                {
                    // Destroyed objects still in the list compare as false and are skipped.
                    if (CurrentInRange[i])
                        Instance.CheckCollision(CurrentInRange[i].transform.position, trans, Nodes, DetachedNodeIds);
                }

                // At most one vertex upload per frame, after physics and collisions have moved
                // chunks.
                Instance.UpdateMesh();
            }
        }

        public void OnTriggerEnter(Collider other)
        {
            // An object entering twice is listed twice; each exit removes one entry.
            CurrentInRange.Add(other.gameObject);
        }

        public void OnTriggerExit(Collider other)
        {
            CurrentInRange.Remove(other.gameObject);
        }


        //In Editor Editing
        public void ClearNodes()
        {
            // Rebuilds the nodes at their start positions and uploads at once; with no instance,
            // clearing Nodes makes the next Activate start fresh.
            if (Instance != null)
            {
                Nodes = Instance.CreateNodes();
                for (int i = 0; i < Nodes.Length; i++)
                {
                    Instance.UpdateChunk(i, Nodes);
                }
                Instance.UpdateMesh();
            }
            else
                Nodes = null;
        }

        void OnDrawGizmosSelected()
        {
            if (Nodes == null)
                return;

            Color original = Gizmos.color;
            Gizmos.color = new Color(1f, 0.5f, 1f, 1);
            for (int i = 0; i < Nodes.Length; i++)
            {
                // A unit cube at each node's origin in world space.
                Gizmos.DrawCube(transform.TransformPoint(Nodes[i].TRS.MultiplyPoint3x4(Vector3.zero)), new Vector3(1, 1, 1));
            }
            Gizmos.color = original;
        }
        #endregion Editor
    }
}
