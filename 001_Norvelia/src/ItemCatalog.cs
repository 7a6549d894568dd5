using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Named game items, loaded per catalog from Resources/Catalogs/&lt;name&gt;: each key lists its
/// variants.
/// </summary>
public static class ItemCatalog
{
    public class Item
    {
    }

    public class Catalog<T> where T : Item
    {
        private static readonly Dictionary<string, Catalog<T>> instances = new Dictionary<string, Catalog<T>>();
        private readonly Dictionary<string, List<T>> items;

        private Catalog(Dictionary<string, List<T>> items)
        {
            this.items = items;
        }

        /// <summary>
        /// The catalog of that name, loaded once; empty when no such asset ships.
        /// </summary>
        public static Catalog<T> GetInstance(string name)
        {
            if (!instances.TryGetValue(name, out var catalog))
            {
                var asset = Resources.Load<TextAsset>("Catalogs/" + name);
                catalog = new Catalog<T>(asset == null ? new Dictionary<string, List<T>>() : JsonConvert.DeserializeObject<Dictionary<string, List<T>>>(asset.text));
                instances[name] = catalog;
            }
            return catalog;
        }

        /// <summary>
        /// The first variant of the key not in alreadySelected; when all are, the first one if
        /// allowRepeat is set. False when the key has none.
        /// </summary>
        public bool GetItem(ref ObjectKey key, out T item, bool allowRepeat, List<Item> alreadySelected)
        {
            item = null;
            if (!this.items.TryGetValue(key.ToString(), out var variants) || variants.Count == 0)
            {
                return false;
            }
            item = variants.Find(v => alreadySelected == null || !alreadySelected.Contains(v)) ?? (allowRepeat ? variants[0] : null);
            return item != null;
        }
    }
}

/// <summary>
/// The name an item is looked up by.
/// </summary>
public struct ObjectKey
{
    private string key;

    public void ToKey(string name)
    {
        this.key = name;
    }

    public override string ToString()
    {
        return this.key;
    }
}
