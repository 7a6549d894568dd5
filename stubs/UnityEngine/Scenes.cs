// Stand-in for the Unity engine: scenes, input and character physics.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single, Additive
    }

    /// <summary>
    /// The one scene there is: it has no file and is first in the build.
    /// </summary>
    public struct Scene
    {
        public string name { get; internal set; }

        public int buildIndex => 0;

        public string path => string.Empty;

        public bool IsValid()
        {
            return this.name != null;
        }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>
        /// Raised when a host unloads the scene (Frames.UnloadScene).
        /// </summary>
        public static event UnityAction<Scene> sceneUnloaded;

        public static int sceneCount => 1;

        /// <summary>
        /// The scene the host started, named by NORVELIA_SCENE (default "Main").
        /// </summary>
        public static Scene GetActiveScene()
        {
            return new Scene { name = Environment.GetEnvironmentVariable("NORVELIA_SCENE") ?? "Main" };
        }

        public static Scene GetSceneAt(int index)
        {
            return index == 0 ? GetActiveScene() : default(Scene);
        }

        internal static void Unloaded()
        {
            sceneUnloaded?.Invoke(GetActiveScene());
        }
    }
}

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Space, Escape, Return
    }

    public enum DeviceOrientation
    {
        Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown
    }

    /// <summary>
    /// No keyboard or sensor is attached: a key is down only in the frame after a host presses
    /// it, and the device is held as a host sets it.
    /// </summary>
    public static class Input
    {
        private static KeyCode pressed;
        private static int pressedFrame = -1;

        public static DeviceOrientation deviceOrientation { get; set; }

        public static void PressKey(KeyCode key)
        {
            pressed = key;
            pressedFrame = Time.frameCount + 1;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return key == pressed && Time.frameCount == pressedFrame;
        }
    }

    public class ControllerColliderHit
    {
        public Collider collider { get; internal set; }

        public GameObject gameObject => this.collider.gameObject;

        public Vector3 point { get; internal set; }
    }
}
