namespace Shatter.Chunks.Collision
{
    using UnityEngine;

    [ExecuteInEditMode]
    public class Collider : MonoBehaviour
    {
        public BoxCollider inner;

        public void Awake()
        {
            // No existence check: each Collider is added once by the pool, so Awake runs once per
            // object.
            inner = gameObject.AddComponent<BoxCollider>(); // we dodge a check for existance here, as this is guarenteed to be the first time this gets called, assuming that container pools work...
        }

        public void Claim(Matrix4x4 TRS, Bounds b)
        {
            inner.center = b.center;
            // Bounds extents are half-sizes, so the box size is twice them.
            inner.size = (b.extents * (2));
            // The fourth matrix column is the translation.
            transform.localPosition = TRS.GetColumn(3);
            transform.localRotation = TRS.GetRotation();
            transform.localScale = TRS.GetScale();

            gameObject.SetActive(true);
        }

        public void Return()
        {
            transform.parent = ColliderPool.Pooler.transform;
            gameObject.SetActive(false);
            // Re-parented and disabled first so a queued collider is inactive under the pool
            // object.
            ColliderPool.Return(this);
        }

        public void UpdateTransform(Vector3 parentpos, Matrix4x4 TRS)
        {
            // World position is the parent position plus the matrix translation; the matrix
            // rotation is taken as world rotation.
            transform.position = parentpos + (Vector3)TRS.GetColumn(3);
            transform.rotation = TRS.GetRotation();
            transform.localScale = TRS.GetScale();
        }
    }
}
