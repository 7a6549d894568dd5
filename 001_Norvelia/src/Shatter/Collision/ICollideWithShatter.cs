namespace Shatter.Collision
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Something whose boxes break the chunks of active buildings while it is in Manager.Colliders.
    /// </summary>
    public interface ICollideWithShatter : IMessenger
    {
        bool ColliderEnabled { get; }

        List<Args> Colliders { get; set; }

        Transform transform { get; }
    }
}
