// Stand-in for the Unity engine: scenes, input and character physics.
using System;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>
        /// The scene the host started, named by NORVELIA_SCENE (default "Main").
        /// </summary>
        public static Scene GetActiveScene()
        {
            return new Scene { name = Environment.GetEnvironmentVariable("NORVELIA_SCENE") ?? "Main" };
        }
    }
}

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Space, Escape, Return
    }

    /// <summary>
    /// No keyboard is attached: no key is ever down.
    /// </summary>
    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            return false;
        }
    }

    public class ControllerColliderHit
    {
        public Collider collider { get; internal set; }

        public GameObject gameObject => this.collider.gameObject;

        public Vector3 point { get; internal set; }
    }
}
