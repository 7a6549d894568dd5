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
