// Stand-in for the Unity engine: the frame loop. The host and tests call it; it is the engine's
// part, not the game's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Frames
    {
        internal const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static bool booted;
        private static float fixedAccumulator;

        /// <summary>
        /// Runs once what the engine runs at load: every [RuntimeInitializeOnLoadMethod].
        /// </summary>
        public static void Boot()
        {
            if (booted)
            {
                return;
            }
            booted = true;
            Time.Reset();
            foreach (var assembly in GameAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var type in types)
                {
                    foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)) && method.GetParameters().Length == 0)
                        {
                            method.Invoke(null, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The assemblies built on the engine, and those they reference in turn (the plug-ins'),
        /// loaded as the engine loads them all at start.
        /// </summary>
        private static List<Assembly> GameAssemblies()
        {
            bool OnEngine(Assembly a) => a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine");
            var found = AppDomain.CurrentDomain.GetAssemblies().Where(OnEngine).ToList();
            for (int i = 0; i < found.Count; i++)
            {
                foreach (var name in found[i].GetReferencedAssemblies().Where(r => found.All(a => a.GetName().Name != r.Name)))
                {
                    var referenced = Assembly.Load(name);
                    if (OnEngine(referenced))
                    {
                        found.Add(referenced);
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Runs one frame: FixedUpdate steps, Start, Update, coroutines, LateUpdate, OnGUI,
        /// end-of-frame coroutines, then destroys.
        /// </summary>
        public static void Step()
        {
            Boot();
            Time.Advance();
            fixedAccumulator += Time.deltaTime;
            // The fixed steps run before the Start pass, so a new script can get FixedUpdate
            // before Start in this stub; in Unity, a script's Start comes before its first
            // FixedUpdate.
            while (fixedAccumulator >= Time.fixedDeltaTime)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                ForEachScript(mono => Call(mono, "FixedUpdate"));
                Physics.Simulate();
                ForEachScript(mono => Resume(mono, Coroutine.Phase.FixedUpdate), false);
            }
            ForEachScript(mono =>
            {
                if (!mono.started)
                {
                    mono.started = true;
                    Call(mono, "Start");
                }
            });
            ForEachScript(mono => Call(mono, "Update"));
            ForEachScript(mono => Resume(mono, Coroutine.Phase.Update), false);
            ForEachScript(mono => Call(mono, "LateUpdate"));
            GUI.BeginFrame();
            ForEachScript(mono => Call(mono, "OnGUI"));
            GUI.EndFrame();
            ForEachScript(mono => Resume(mono, Coroutine.Phase.EndOfFrame), false);
            foreach (var obj in pendingDestroy.ToArray())
            {
                DestroyNow(obj);
            }
            pendingDestroy.Clear();
        }

        /// <summary>
        /// Runs frames about 60 a second.
        /// </summary>
        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Step();
                Thread.Sleep(15);
            }
        }

        /// <summary>
        /// Runs frames until the condition holds or the time runs out; tells which.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, float seconds = 10)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                {
                    return false;
                }
                Step();
                Thread.Sleep(5);
            }
            return true;
        }

        /// <summary>
        /// Destroys the objects of the scene, as loading another scene does; those marked
        /// DontDestroyOnLoad stay.
        /// </summary>
        public static void UnloadScene()
        {
            foreach (var obj in objects.ToArray())
            {
                if (obj.transform.parent == null && !obj.keptOnLoad)
                {
                    DestroyNow(obj);
                }
            }
            SceneManagement.SceneManager.Unloaded();
        }

        /// <summary>
        /// Destroys every object, as when the player quits, and starts the clock again.
        /// </summary>
        public static void Quit()
        {
            ForEachScript(mono => Call(mono, "OnApplicationQuit"), false);
            foreach (var obj in objects.ToArray())
            {
                DestroyNow(obj);
            }
            objects.Clear();
            booted = false;
        }

        internal static void Register(GameObject obj)
        {
            objects.Add(obj);
        }

        internal static void Unregister(GameObject obj)
        {
            objects.Remove(obj);
        }

        internal static IEnumerable<GameObject> AllObjects()
        {
            return objects.Where(o => !o.destroyed).ToArray();
        }

        internal static IEnumerable<Component> AllComponents()
        {
            return AllObjects().SelectMany(o => o.components.Where(c => !c.destroyed));
        }

        internal static void Awaken(MonoBehaviour mono)
        {
            if (mono.awoken)
            {
                return;
            }
            mono.awoken = true;
            Call(mono, "Awake");
            if (mono.enabled && !mono.destroyed)
            {
                Call(mono, "OnEnable");
            }
        }

        internal static void ActiveChanged(GameObject obj, bool wasActive)
        {
            foreach (var mono in obj.GetComponentsInChildren<MonoBehaviour>(true))
            {
                var between = mono.transform;
                while (between != obj.transform && between.gameObject.activeSelf)
                {
                    between = between.parent;
                }
                if (between != obj.transform)
                {
                    continue;
                }
                if (mono.gameObject.activeInHierarchy && !wasActive)
                {
                    if (!mono.awoken)
                    {
                        Awaken(mono);
                    }
                    else if (mono.enabled)
                    {
                        Call(mono, "OnEnable");
                    }
                }
                else if (!mono.gameObject.activeInHierarchy && wasActive && mono.awoken && mono.enabled)
                {
                    Call(mono, "OnDisable");
                    mono.StopAllCoroutines();
                }
            }
        }

        internal static void DestroyAtEndOfFrame(Object obj)
        {
            if (!pendingDestroy.Contains(obj))
            {
                pendingDestroy.Add(obj);
            }
        }

        internal static void DestroyAfter(Object obj, float delay)
        {
            // Unlike Unity, the delay is kept by a new GameObject that runs a coroutine. Code that
            // lists objects can see that object, and UnloadScene destroys it, which cancels the
            // pending destroy even for an object marked DontDestroyOnLoad.
            var runner = new GameObject("Destroy Timer").AddComponent<MonoBehaviour>();
            runner.StartCoroutine(DestroyLater(obj, delay, runner.gameObject));
        }

        private static System.Collections.IEnumerator DestroyLater(Object obj, float delay, GameObject runner)
        {
            yield return new WaitForSeconds(delay);
            Object.Destroy(obj);
            Object.Destroy(runner);
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                // As the engine does, every script of the object and its children is disabled
                // before any part of them is destroyed.
                go.SetActive(false);
                foreach (var child in go.transform.children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (var component in go.components.ToArray())
                {
                    DestroyNow(component);
                }
                go.transform.SetParent(null);
                objects.Remove(go);
            }
            else if (obj is MonoBehaviour mono)
            {
                if (mono.awoken)
                {
                    if (mono.enabled && mono.gameObject.activeInHierarchy)
                    {
                        Call(mono, "OnDisable");
                    }
                    Call(mono, "OnDestroy");
                }
                mono.StopAllCoroutines();
            }
            obj.destroyed = true;
        }

        private static void Resume(MonoBehaviour mono, Coroutine.Phase phase)
        {
            foreach (var coroutine in mono.coroutines.ToArray())
            {
                coroutine.Advance(phase);
            }
        }

        private static void ForEachScript(Action<MonoBehaviour> action, bool enabledOnly = true)
        {
            foreach (var obj in objects.ToArray())
            {
                if (obj.destroyed || !obj.activeInHierarchy)
                {
                    continue;
                }
                foreach (var component in obj.components.ToArray())
                {
                    if (component is MonoBehaviour mono && !mono.destroyed && mono.awoken && (mono.enabled || !enabledOnly))
                    {
                        action(mono);
                    }
                }
            }
        }

        internal static MethodInfo Method(Type type, string name)
        {
            lock (methods)
            {
                if (!methods.TryGetValue((type, name), out var method))
                {
                    for (var t = type; t != null && method == null; t = t.BaseType)
                    {
                        method = t.GetMethod(name, Flags | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    }
                    methods[(type, name)] = method;
                }
                return method;
            }
        }

        private static MethodInfo MethodWithOne(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var method = t.GetMethods(Flags | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 1);
                if (method != null)
                {
                    return method;
                }
            }
            return null;
        }

        /// <summary>
        /// Calls a script's message method by name, as the engine does; an exception is logged
        /// and the frame goes on. A method that returns IEnumerator runs as a coroutine; one that
        /// takes a parameter gets the value. Tells whether the script has the method.
        /// </summary>
        public static bool Call(MonoBehaviour mono, string name, object value = null)
        {
            var method = Method(mono.GetType(), name);
            object[] arguments = null;
            if (method == null)
            {
                method = MethodWithOne(mono.GetType(), name);
                if (method == null)
                {
                    return false;
                }
                arguments = new[] { value };
            }
            try
            {
                var result = method.Invoke(mono, arguments);
                // Any message that returns IEnumerator is started as a coroutine here, Awake and
                // Update included; Unity accepts this for Start and a few other messages but
                // rejects Awake, Update, FixedUpdate and LateUpdate as coroutines.
                if (result is System.Collections.IEnumerator routine)
                {
                    mono.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }
    }
}
