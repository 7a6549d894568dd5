// Stand-in for the Unity engine: copies of objects, as Instantiate makes them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Clone(original, parent);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var clone = (T)Clone(original, null);
            var transform = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
            if (transform != null)
            {
                transform.position = position;
                transform.rotation = rotation;
            }
            return clone;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var clone = Instantiate(original, parent);
            var transform = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
            transform.position = position;
            transform.rotation = rotation;
            return clone;
        }

        public static Object Instantiate(Object original)
        {
            return Clone(original, null);
        }

        /// <summary>
        /// A GameObject is copied with its children and components, their fields copied and
        /// references inside the copied hierarchy pointed at the copies; a component brings its
        /// whole GameObject. The copy wakes once it is whole.
        /// </summary>
        private static Object Clone(Object original, Transform parent)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is ScriptableObject)
            {
                // A ScriptableObject is copied shallowly here and keeps its name; Unity copies its
                // serialized data and appends (Clone) to the name.
                return (Object)original.MemberwiseClone();
            }
            var root = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = Copy(root, map);
            copy.name = root.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component).ToArray())
            {
                CopyFields((Component)pair.Key, (Component)pair.Value, map);
            }
            copy.transform.SetParent(parent, false);
            if (root.activeSelf)
            {
                copy.SetActive(true);
            }
            return map[original];
        }

        private static GameObject Copy(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name);
            copy.SetActive(false);
            if (original.transform.GetType() != typeof(Transform))
            {
                copy.AddComponent(original.transform.GetType());
            }
            copy.tag = original.tag;
            copy.layer = original.layer;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var component in original.components.Skip(1).Where(c => !c.destroyed))
            {
                map[component] = copy.AddComponent(component.GetType());
            }
            foreach (var child in original.transform.children)
            {
                var childCopy = Copy(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform);
                if (child.gameObject.activeSelf)
                {
                    childCopy.SetActive(true);
                }
            }
            return copy;
        }

        /// <summary>
        /// Serialized data is copied, not shared, as the engine's serializer does: arrays, lists
        /// and [Serializable] objects get copies of their own.
        /// </summary>
        private static object CopyValue(object value)
        {
            if (value == null || value is string)
            {
                return value;
            }
            var type = value.GetType();
            if (value is Array array)
            {
                // Arrays and lists are copied one level deep here, so elements of a [Serializable]
                // class stay shared with the original; Unity gives the copy elements of its own.
                return array.Clone();
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(type, value);
            }
            if (type.IsClass && type.IsSerializable && !(value is Delegate))
            {
                return typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
            }
            return value;
        }

        private static void CopyFields(Component original, Component copy, Dictionary<Object, Object> map)
        {
            for (var type = original.GetType(); type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                // Every instance field is copied here, private and [NonSerialized] ones too; Unity
                // copies only serialized fields and leaves the rest as the new component's
                // initializers set them.
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (type == typeof(Transform) && field.FieldType != typeof(Vector3) && field.FieldType != typeof(Quaternion))
                    {
                        continue;
                    }
                    var value = field.GetValue(original);
                    field.SetValue(copy, value is Object o ? (map.TryGetValue(o, out var mapped) ? mapped : value) : CopyValue(value));
                }
            }
        }
    }
}
