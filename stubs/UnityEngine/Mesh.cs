// Stand-in for the Unity engine: meshes, colliders, animators and cameras. Nothing is drawn or
// simulated here; each keeps its state so a test can read it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute
    {
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        public Bounds bounds { get; set; }

        public int vertexCount => this.vertices.Length;

        public void RecalculateBounds()
        {
            var b = new Bounds(this.vertices.Length > 0 ? this.vertices[0] : Vector3.zero, Vector3.zero);
            foreach (var v in this.vertices)
            {
                b.Encapsulate(v);
            }
            this.bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get { return this.sharedMesh ?? (this.sharedMesh = new Mesh()); }
            set { this.sharedMesh = value; }
        }
    }

    /// <summary>
    /// Plain physics: each fixed step, colliders whose boxes overlap, one of them a trigger, tell
    /// the scripts on both objects OnTriggerEnter, then OnTriggerStay while they overlap, and
    /// OnTriggerExit when they part.
    /// </summary>
    public static class Physics
    {
        private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        internal static void Simulate()
        {
            var colliders = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Length; i++)
            {
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    var a = colliders[i];
                    var b = colliders[j];
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && a.bounds.Intersects(b.bounds))
                    {
                        now.Add((a, b));
                    }
                }
            }
            foreach (var pair in now)
            {
                Tell(pair, touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            }
            foreach (var pair in touching.Where(p => !now.Contains(p)).ToArray())
            {
                Tell(pair, "OnTriggerExit");
            }
            touching = now;
        }

        private static void Tell((Collider A, Collider B) pair, string message)
        {
            if (pair.A != null && pair.B != null)
            {
                pair.A.gameObject.SendMessage(message, pair.B, SendMessageOptions.DontRequireReceiver);
                pair.B.gameObject.SendMessage(message, pair.A, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public bool isTrigger { get; set; }

        /// <summary>
        /// The box in the world that holds the collider, rotation left out.
        /// </summary>
        public virtual Bounds bounds => new Bounds(this.transform.position, Vector3.zero);

        /// <summary>
        /// A box of this size around a local centre, as it stands in the world.
        /// </summary>
        protected Bounds WorldBox(Vector3 center, Vector3 size)
        {
            var scaled = Vector3.Scale(size, this.transform.lossyScale);
            return new Bounds(this.transform.TransformPoint(center), new Vector3(Math.Abs(scaled.x), Math.Abs(scaled.y), Math.Abs(scaled.z)));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds => this.WorldBox(this.center, this.size);
    }

    /// <summary>
    /// Moves its object by the motion asked for, then tells the object's scripts
    /// OnControllerColliderHit for each other solid collider its box overlaps; nothing stops it.
    /// </summary>
    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        public float height { get; set; } = 2;

        public override Bounds bounds => this.WorldBox(this.center, new Vector3(this.radius * 2, this.height, this.radius * 2));

        public void Move(Vector3 motion)
        {
            this.transform.position += motion;
            var box = this.bounds;
            foreach (var other in Object.FindObjectsOfType<Collider>())
            {
                if (other.enabled && !other.isTrigger && other.gameObject != this.gameObject && box.Intersects(other.bounds))
                {
                    this.gameObject.SendMessage("OnControllerColliderHit", new ControllerColliderHit { collider = other, point = other.bounds.center }, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    /// <summary>
    /// Keeps its parameters; nothing plays.
    /// </summary>
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        private readonly Dictionary<int, object> parameters = new Dictionary<int, object>();

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = 23;
                foreach (char c in name)
                {
                    hash = hash * 31 + c;
                }
                return hash;
            }
        }

        public void SetInteger(int id, int value) { this.parameters[id] = value; }

        public void SetFloat(int id, float value) { this.parameters[id] = value; }

        public int GetInteger(int id) => this.parameters.TryGetValue(id, out var v) ? (int)v : 0;

        public float GetFloat(int id) => this.parameters.TryGetValue(id, out var v) ? (float)v : 0;
    }

    /// <summary>
    /// A perspective camera; the main one is the first enabled camera tagged MainCamera.
    /// </summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000;

        public float aspect => (float)Screen.width / Screen.height;

        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera");

        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1, 1, -1)) * this.transform.worldToLocalMatrix;

        public Matrix4x4 projectionMatrix
        {
            get
            {
                float f = 1 / (float)Math.Tan(this.fieldOfView * Mathf.Deg2Rad / 2);
                float n = this.nearClipPlane, r = this.farClipPlane;
                return new Matrix4x4 { m00 = f / this.aspect, m11 = f, m22 = -(r + n) / (r - n), m23 = -2 * r * n / (r - n), m32 = -1 };
            }
        }

        /// <summary>
        /// Pixels from the bottom left, and the distance in front of the camera as z.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var view = this.worldToCameraMatrix.MultiplyPoint3x4(position);
            var clip = this.projectionMatrix.MultiplyPoint(view);
            return new Vector3((clip.x + 1) / 2 * Screen.width, (clip.y + 1) / 2 * Screen.height, -view.z);
        }
    }
}

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    /// <summary>
    /// Plays nothing aloud; keeps what it was told.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public bool isPlaying { get; private set; }

        public void Play()
        {
            this.isPlaying = true;
        }

        public void Stop()
        {
            this.isPlaying = false;
        }
    }

    /// <summary>
    /// Draws nothing: there is no scene view.
    /// </summary>
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }
    }

    public static class GeometryUtility
    {
        /// <summary>
        /// The six planes of the camera's view, normals pointing inwards: left, right, bottom,
        /// top, near, far.
        /// </summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            var m = camera.projectionMatrix * camera.worldToCameraMatrix;
            Func<int, Vector4> row = r => new Vector4(m[r, 0], m[r, 1], m[r, 2], m[r, 3]);
            var planes = new Plane[6];
            var w = row(3);
            for (int i = 0; i < 3; i++)
            {
                var r = row(i);
                planes[i * 2] = Make(w.x + r.x, w.y + r.y, w.z + r.z, w.w + r.w);
                planes[i * 2 + 1] = Make(w.x - r.x, w.y - r.y, w.z - r.z, w.w - r.w);
            }
            return planes;
        }

        private static Plane Make(float a, float b, float c, float d)
        {
            var normal = new Vector3(a, b, c);
            float length = normal.magnitude;
            return new Plane(normal, d / length);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position { get; set; }

        public Vector2 delta { get; set; }

        public int pointerId { get; set; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
    }
}
