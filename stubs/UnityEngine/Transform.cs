// Stand-in for the Unity engine: the place of an object in the hierarchy, kept as a local
// position, rotation and scale under its parent.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get { return this.parentTransform; }
            set { this.SetParent(value); }
        }

        public Transform root => this.parentTransform == null ? this : this.parentTransform.root;

        public Matrix4x4 localToWorldMatrix => (this.parentTransform?.localToWorldMatrix ?? Matrix4x4.identity) * Matrix4x4.TRS(this.localPosition, this.localRotation, this.localScale);

        public Matrix4x4 worldToLocalMatrix => this.localToWorldMatrix.inverse;

        public Vector3 position
        {
            get { return this.parentTransform == null ? this.localPosition : this.parentTransform.TransformPoint(this.localPosition); }
            set { this.localPosition = this.parentTransform == null ? value : this.parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return this.parentTransform == null ? this.localRotation : this.parentTransform.rotation * this.localRotation; }
            set { this.localRotation = this.parentTransform == null ? value : Quaternion.Inverse(this.parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return this.rotation.eulerAngles; }
            set { this.rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return this.localRotation.eulerAngles; }
            set { this.localRotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale => this.localToWorldMatrix.lossyScale;

        public Vector3 forward => this.rotation * Vector3.forward;

        public Vector3 up => this.rotation * Vector3.up;

        public Vector3 right => this.rotation * Vector3.right;

        public int childCount => this.children.Count;

        public Transform GetChild(int index)
        {
            return this.children[index];
        }

        public IEnumerator GetEnumerator()
        {
            return this.children.ToArray().GetEnumerator();
        }

        public void SetAsFirstSibling()
        {
            if (this.parentTransform != null)
            {
                this.parentTransform.children.Remove(this);
                this.parentTransform.children.Insert(0, this);
            }
        }

        /// <summary>
        /// Matches a direct child's name only; Unity's Find also takes a path such as "a/b" to
        /// reach deeper children.
        /// </summary>
        public Transform Find(string name)
        {
            return this.children.Find(c => c.gameObject.name == name);
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            return this.localToWorldMatrix.MultiplyPoint3x4(point);
        }

        public Vector3 TransformVector(Vector3 vector)
        {
            return this.localToWorldMatrix.MultiplyVector(vector);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            return this.worldToLocalMatrix.MultiplyPoint3x4(point);
        }

        public void Rotate(Vector3 eulers)
        {
            this.localRotation = this.localRotation * Quaternion.Euler(eulers);
        }

        public void LookAt(Vector3 worldPosition)
        {
            this.rotation = Quaternion.LookRotation(worldPosition - this.position);
        }

        /// <summary>
        /// Keeps the world position, rotation and scale, as Unity does by default.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            this.SetParent(newParent, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            var world = this.position;
            var worldRotation = this.rotation;
            var worldScale = this.lossyScale;
            this.parentTransform?.children.Remove(this);
            this.parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                this.position = world;
                this.rotation = worldRotation;
                var parentScale = newParent?.lossyScale ?? Vector3.one;
                this.localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
            }
        }
    }

    /// <summary>
    /// Each value is stored on its own; in Unity, anchoredPosition, sizeDelta and the offsets are
    /// tied together, so setting one changes the others.
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }

        public Vector2 anchoredPosition { get; set; }

        public Vector2 anchorMin { get; set; }

        public Vector2 anchorMax { get; set; }

        public Vector2 pivot { get; set; }

        public Vector2 offsetMin { get; set; }

        public Vector2 offsetMax { get; set; }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The screen point in the rectangle's own plane, from its pivot; the UI here has no
        /// camera of its own, so the point is taken from the rectangle's place on the screen.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera camera, out Vector2 localPoint)
        {
            var local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, 0));
            localPoint = new Vector2(local.x, local.y);
            // Always true here; Unity gives false when the screen point's ray does not meet the
            // rectangle's plane.
            return true;
        }
    }
}
