namespace Shatter.Collision
{
    using System;
    using UnityEngine;

    /// <summary>
    /// One box that breaks chunks: its half size, who it belongs to and what a hit does.
    /// </summary>
    public class Args
    {
        public bool Consume;
        public Vector3 Direction;
        public IMessenger Source;
        public ColliderType CollideType;
        /// <summary>
        /// Half the box's size on each axis.
        /// </summary>
        public Vector3 CollisionScale;

        Func<Vector3> GetCenter;

        public void SetGetCenter(Func<Vector3> getCenter)
        {
            GetCenter = getCenter;
        }

        /// <summary>
        /// The box centre: the given function's answer, or else the source's position.
        /// </summary>
        public Vector3 Center
        {
            get { return GetCenter != null ? GetCenter() : Source.position; }
        }
    }
}
