using TapjoyUnity.Internal.UnityCompat;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TapjoyUnity.Internal
{
    public sealed class TapjoyUnityInit : MonoBehaviour
    {
        private static bool initialized;

        private void Awake()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;
#if UNITY_ANDROID && !UNITY_EDITOR
			ApiBindingAndroid.Install();
#endif
            SceneManager.activeSceneChanged += (oldScene, newScene) => UnityDependency.OnActiveSceneChanged(Wrap(oldScene), Wrap(newScene));
            SceneManager.sceneLoaded += (scene, mode) => UnityDependency.OnSceneLoaded(Wrap(scene), (int)mode);
            SceneManager.sceneUnloaded += scene => UnityDependency.OnSceneUnloaded(Wrap(scene));
            UnityDependency.sceneCount = () => SceneManager.sceneCount;
            UnityDependency.GetActiveScene = () => Wrap(SceneManager.GetActiveScene());
            UnityDependency.GetSceneAt = index => Wrap(SceneManager.GetSceneAt(index));
            UnityDependency.ToJson = JsonUtility.ToJson;
        }

        private static SceneCompat Wrap(Scene scene)
        {
            return new SceneCompat(scene, scene.IsValid(), scene.buildIndex, scene.name, scene.path);
        }
    }
}
