// Stand-in for the Unity engine: assets the program loads by path from its Resources folder,
// copied next to the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text, byte[] bytes)
        {
            this.text = text;
            this.bytes = bytes;
        }

        public string text { get; }

        public byte[] bytes { get; }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

        public static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        /// <summary>
        /// A ScriptableObject comes from &lt;path&gt;.json (its public fields), a TextAsset from the
        /// file itself; anything missing is null, as in Unity.
        /// </summary>
        public static Object Load(string path, Type type)
        {
            if (registered.TryGetValue(path, out var found))
            {
                return type.IsInstanceOfType(found) ? found : null;
            }
            var directory = Path.GetDirectoryName(Path.Combine(Root, path));
            if (!Directory.Exists(directory))
            {
                return null;
            }
            var file = Directory.GetFiles(directory, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault();
            if (file == null)
            {
                return null;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(ScriptableObject))
            {
                var asset = ScriptableObject.CreateInstance(type);
                JsonConvert.PopulateObject(File.ReadAllText(file), asset);
                asset.name = Path.GetFileName(path);
                return asset;
            }
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                return new TextAsset(File.ReadAllText(file), File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            }
            return null;
        }

        /// <summary>
        /// Loads at once; the request is already done.
        /// </summary>
        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return new ResourceRequest(Load<T>(path));
        }

        /// <summary>
        /// Makes an object loadable under a path; a test hands in its input this way. A
        /// GameObject becomes an asset: built inactive, it leaves the scene and is active in
        /// the copies Instantiate makes.
        /// </summary>
        public static void Register(string path, Object obj)
        {
            (obj as GameObject)?.MakeAsset();
            registered[path] = obj;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone => true;
    }

    public class ResourceRequest : AsyncOperation
    {
        internal ResourceRequest(Object asset)
        {
            this.asset = asset;
        }

        public Object asset { get; }
    }
}
