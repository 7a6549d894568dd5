// Stand-in for the Unity engine: objects, components and their life cycle.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        public HideFlags hideFlags { get; set; }

        /// <summary>
        /// A destroyed object compares equal to null, as in Unity.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return o != null;
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && this.destroyed;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // Only the name is returned here; Unity's ToString also gives the type in brackets
            // after the name.
            return this.name;
        }

        /// <summary>
        /// Takes effect at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null))
            {
                Frames.DestroyAtEndOfFrame(obj);
            }
        }

        public static void Destroy(Object obj, float delay)
        {
            Frames.DestroyAfter(obj, delay);
        }

        public static void DestroyImmediate(Object obj)
        {
            Frames.DestroyNow(obj);
        }

        /// <summary>
        /// The object outlives the unloading of the scene (Frames.UnloadScene).
        /// </summary>
        public static void DontDestroyOnLoad(Object obj)
        {
            var go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go != null)
            {
                // The root of the object is kept here; Unity applies DontDestroyOnLoad only to
                // root objects and warns otherwise.
                go.transform.root.gameObject.keptOnLoad = true;
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only components are searched here, so FindObjectsOfType<GameObject> and
            // ScriptableObject types find nothing; Unity finds loaded objects of those types too.
            return Frames.AllComponents().Where(c => c.gameObject.activeInHierarchy).OfType<T>().ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => this.gameObject.transform;

        public string tag
        {
            get { return this.gameObject.tag; }
            set { this.gameObject.tag = value; }
        }

        public T GetComponent<T>()
        {
            return this.gameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return this.gameObject.GetComponent(type);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return this.gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return this.gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public void SendMessage(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            this.gameObject.SendMessage(methodName, options);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            this.gameObject.BroadcastMessage(methodName, options);
        }

        public T GetComponentInParent<T>()
        {
            return this.gameObject.GetComponentInParent<T>();
        }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get { return this.isEnabled; }
            set
            {
                if (this.isEnabled == value)
                {
                    return;
                }
                this.isEnabled = value;
                if (this.gameObject != null && this.gameObject.activeInHierarchy && this is MonoBehaviour mono && mono.awoken)
                {
                    Frames.Call(mono, value ? "OnEnable" : "OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled => this.isEnabled && this.gameObject.activeInHierarchy;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            // The instance is made with new here, and no Awake or OnEnable runs; Unity's
            // CreateInstance calls both.
            return new T();
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            return (ScriptableObject)Activator.CreateInstance(type);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keptOnLoad;
        private bool selfActive = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            this.tag = "Untagged";
            this.AddComponentInternal(typeof(Transform));
            Frames.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var type in components)
            {
                this.AddComponent(type);
            }
        }

        public GameObject gameObject => this;

        public Transform transform => (Transform)this.components[0];

        public string tag { get; set; }

        public int layer { get; set; }

        public bool activeInHierarchy => this.selfActive && (this.transform.parent == null || this.transform.parent.gameObject.activeInHierarchy);

        public bool activeSelf => this.selfActive;

        public void SetActive(bool value)
        {
            if (this.selfActive == value)
            {
                return;
            }
            bool wasActive = this.activeInHierarchy;
            this.selfActive = value;
            Frames.ActiveChanged(this, wasActive);
        }

        /// <summary>
        /// Makes this object an asset, as a prefab is: out of the scene, active, and woken only
        /// in its copies.
        /// </summary>
        internal void MakeAsset()
        {
            foreach (var t in this.GetComponentsInChildren<Transform>(true))
            {
                Frames.Unregister(t.gameObject);
            }
            this.selfActive = true;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)this.AddComponent(typeof(T));
        }

        /// <summary>
        /// Adds the component with those it requires; Awake and OnEnable run at once when the
        /// object is active.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var needed in require.Types)
                {
                    if (needed != null && this.GetComponent(needed) == null)
                    {
                        this.AddComponent(needed);
                    }
                }
            }
            var component = this.AddComponentInternal(type);
            if (component is MonoBehaviour mono && this.activeInHierarchy)
            {
                Frames.Awaken(mono);
            }
            return component;
        }

        /// <summary>
        /// A Transform of another kind (a RectTransform) takes the place of the plain one.
        /// </summary>
        private Component AddComponentInternal(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            component.name = this.name;
            Serialized(component);
            if (component is Transform && this.components.Count > 0 && this.components[0].GetType() == typeof(Transform))
            {
                this.components[0] = component;
            }
            else
            {
                this.components.Add(component);
            }
            return component;
        }

        /// <summary>
        /// As the engine's serializer does, a public string or [Serializable] class field is
        /// never null on a new component.
        /// </summary>
        private static void Serialized(Component component)
        {
            foreach (var field in component.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
            {
                var type = field.FieldType;
                if (type == typeof(string) && field.GetValue(component) == null)
                {
                    field.SetValue(component, string.Empty);
                }
                if (type.IsClass && type.IsSerializable && !typeof(Object).IsAssignableFrom(type) && type != typeof(string) && !type.IsArray && field.GetValue(component) == null && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    field.SetValue(component, Activator.CreateInstance(type));
                }
            }
        }

        public T GetComponent<T>()
        {
            foreach (var c in this.components)
            {
                if (c is T t && !c.destroyed)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            return this.components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        }

        public T[] GetComponents<T>()
        {
            return this.components.Where(c => !c.destroyed).OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return this.GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            if (includeInactive || this.activeInHierarchy)
            {
                found.AddRange(this.GetComponents<T>());
            }
            foreach (var child in this.transform.children)
            {
                found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            }
            return found.ToArray();
        }

        /// <summary>
        /// Calls the method by that name on every script of this object.
        /// </summary>
        public void SendMessage(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            this.SendMessage(methodName, null, options);
        }

        /// <summary>
        /// Calls the method by that name, with the value when it takes one, on every script of
        /// this object.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (var mono in this.GetComponents<MonoBehaviour>())
            {
                received |= Frames.Call(mono, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        /// <summary>
        /// SendMessage to this object and every child.
        /// </summary>
        public void BroadcastMessage(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is ignored here, so no error is logged when nothing receives
            // the message; Unity logs one under RequireReceiver.
            foreach (var t in this.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.SendMessage(methodName, SendMessageOptions.DontRequireReceiver);
            }
        }

        public T GetComponentInParent<T>()
        {
            // Inactive parents are searched here too; Unity's GetComponentInParent skips inactive
            // objects unless it is told to include them.
            for (var t = this.transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
            }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            // The name is matched whole here; Unity's Find also accepts a path of names separated
            // by slashes.
            return Frames.AllObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type[] Types { get; }

        public RequireComponent(Type type, Type type2 = null, Type type3 = null)
        {
            this.Types = new[] { type, type2, type3 };
        }
    }
}
