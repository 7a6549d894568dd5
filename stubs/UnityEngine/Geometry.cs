// Stand-in for the Unity engine: boxes, planes and colours.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.extents = size * 0.5f;
        }

        public Vector3 size
        {
            get { return this.extents * 2; }
            set { this.extents = value * 0.5f; }
        }

        public Vector3 min => this.center - this.extents;

        public Vector3 max => this.center + this.extents;

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            this.extents = (max - min) * 0.5f;
            this.center = min + this.extents;
        }

        public void Encapsulate(Vector3 point)
        {
            this.SetMinMax(Vector3.Min(this.min, point), Vector3.Max(this.max, point));
        }

        public void Encapsulate(Bounds bounds)
        {
            this.Encapsulate(bounds.min);
            this.Encapsulate(bounds.max);
        }

        /// <summary>
        /// Grows the size by amount on every axis.
        /// </summary>
        public void Expand(float amount)
        {
            this.extents += new Vector3(amount, amount, amount) * 0.5f;
        }

        public bool Contains(Vector3 point)
        {
            var min = this.min;
            var max = this.max;
            return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y && point.z >= min.z && point.z <= max.z;
        }

        public bool Intersects(Bounds other)
        {
            return this.min.x <= other.max.x && this.max.x >= other.min.x && this.min.y <= other.max.y && this.max.y >= other.min.y && this.min.z <= other.max.z && this.max.z >= other.min.z;
        }

        public Vector3 ClosestPoint(Vector3 point)
        {
            return Vector3.Max(this.min, Vector3.Min(this.max, point));
        }

        public override string ToString()
        {
            return string.Format("Center: {0}, Extents: {1}", this.center, this.extents);
        }
    }

    /// <summary>
    /// The points p with Dot(normal, p) + distance = 0; the normal's side is positive.
    /// </summary>
    public struct Plane
    {
        public Vector3 normal { get; set; }

        public float distance { get; set; }

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            this.normal = inNormal.normalized;
            this.distance = -Vector3.Dot(this.normal, inPoint);
        }

        public Plane(Vector3 inNormal, float d)
        {
            this.normal = inNormal.normalized;
            this.distance = d;
        }

        public float GetDistanceToPoint(Vector3 point)
        {
            return Vector3.Dot(this.normal, point) + this.distance;
        }
    }

    [Serializable]
    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

        public static implicit operator Color32(Color c) => new Color32((byte)Math.Round(Mathf.Clamp01(c.r) * 255), (byte)Math.Round(Mathf.Clamp01(c.g) * 255), (byte)Math.Round(Mathf.Clamp01(c.b) * 255), (byte)Math.Round(Mathf.Clamp01(c.a) * 255));

        public override string ToString()
        {
            return string.Format("RGBA({0}, {1}, {2}, {3})", this.r, this.g, this.b, this.a);
        }
    }
}

namespace Unity.Collections
{
    public enum Allocator
    {
        Temp, TempJob, Persistent
    }

    /// <summary>
    /// A fixed-length array that is given back with Dispose.
    /// </summary>
    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] items;

        /// <summary>
        /// The allocator is ignored here and the array is ordinary managed memory; Unity allocates
        /// native memory according to the allocator.
        /// </summary>
        public NativeArray(int length, Allocator allocator)
        {
            this.items = new T[length];
        }

        public NativeArray(T[] array, Allocator allocator)
        {
            this.items = (T[])array.Clone();
        }

        public int Length => this.items?.Length ?? 0;

        public T this[int index]
        {
            get { return this.items[index]; }
            set { this.items[index] = value; }
        }

        public void Dispose()
        {
            // Dispose here only drops the array, so a later index throws a NullReferenceException;
            // Unity's safety checks report the use of a disposed array instead.
            this.items = null;
        }
    }
}
