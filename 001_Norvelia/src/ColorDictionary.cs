/*
 * Maps key colors to palette names and resolves each name to a pallet item from the "RPI" catalog,
 * whose color becomes the output for that key. Entries live in kvList. Cache maps a packed hash of
 * each key color to its resolved color, and is filled per entry on Add or rebuilt by
 * GenerateCache. The indexer, Contains and GetValue read only Cache, so an entry that is not
 * cached yet looks absent. An entry that holds an item subscribes to it, so item changes raise
 * OnRPIChange. ColorVarianceDict matches keys with a tolerance of one per channel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ColorDictionary : IEnumerable<ColorDictionary.KeyValue> {
    /// <summary>
    /// One entry. Key is the source color and Value is the palette name used to build the catalog
    /// key. CurrentlySelected is not serialized and is filled again by SelectNewItem.
    /// </summary>
    [Serializable]
    public class KeyValue {
        public string Value;
        public Color32 Key;
        
        [NonSerialized]
        public Rampage_PalletItem CurrentlySelected;

        public KeyValue(Color32 Key, string Value) {
            this.Key = Key;
            this.Value = Value;
        }

        /// <summary>
        /// Carries over the selected item without subscribing to it; Add(KeyValue) does the
        /// subscribing.
        /// </summary>
        public KeyValue(KeyValue copy)
        {
            Value = copy.Value;
            Key = copy.Key;
            CurrentlySelected = copy.CurrentlySelected;
        }
    }


    /// <summary>
    /// Lookups here tolerate small channel differences, and an unmatched color passes through
    /// unchanged rather than turning white.
    /// </summary>
    public class ColorVarianceDict : ColorDictionary {

        /// <summary>
        /// Finds the first entry within tolerance, then reads the base cache with that entry's
        /// exact key. For example, (249,101,102,255) matches (248,102,102,255) and returns the
        /// color cached for Midtown_Pallet_Red_V7. If that entry is not cached, the result is
        /// white.
        /// </summary>
        public override Color32 this[Color32 c]
        {
            get {
                KeyValue returned = GetEntry(c);
                
                if(returned != null) {
                    return base[ returned.Key ];
                }
                return c;
            }
        }

        public bool WithinVariance( byte b, byte c ) {
            // The byte subtraction is done in int, so there is no wraparound: 0 against 255 gives
            // 255, not 1.
            return Mathf.Abs( b - c ) <= 1;
        }
        public string GetName(Color32 c) => GetEntry(c)?.Value;

        /// <summary>
        /// Linear scan in list order, where the first match wins. Key colors that are within one of
        /// each other on every channel therefore shadow later entries.
        /// </summary>
        public KeyValue GetEntry(Color32 c) {
            for(int i=0;i<kvList.Count;i++){
                Color32 col = kvList[i].Key;
                if( WithinVariance( c.r, col.r ) && WithinVariance( c.g, col.g ) && WithinVariance( c.b, col.b ) && WithinVariance( c.a, col.a ) ){
                    return kvList[i];
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The three-value initializer calls Add with autoCache true. Each entry is resolved against
    /// the catalog during static initialization, using the constructor's theme "Default", and the
    /// shared AS list grows with every pick.
    /// </summary>
    public static ColorVarianceDict defaultValues = new ColorVarianceDict()

    {
        {new Color32(248, 102, 102, 255), "Midtown_Pallet_Red_V7",true},
        {new Color32(158, 63, 51, 255), "Midtown_Pallet_Red_V5",true},
        {new Color32(219, 40, 18, 255), "Midtown_Pallet_Red_V3",true},
        {new Color32(252, 115, 109, 255), "Midtown_Pallet_Red_V1",true},
        {new Color32(182, 144, 107, 255), "Midtown_Pallet_Brown_V3",true},
        {new Color32(179, 124, 67, 255), "Midtown_Pallet_Brown_V1",true},
        {new Color32(235, 232, 217, 255), "Midtown_Pallet_Cream_V3",true},
        {new Color32(240, 240, 238, 255), "Midtown_Pallet_Cream_V1",true},
        {new Color32(217, 133, 87, 255), "Midtown_Pallet_Brown_V5",true},
        {new Color32(145, 92, 61, 255), "Midtown_Pallet_Red_V8",true},
        {new Color32(149, 54, 36, 255), "Midtown_Pallet_Red_V6",true},
        {new Color32(191, 32, 37, 255), "Midtown_Pallet_Red_V4",true},
        {new Color32(215, 59, 63, 255), "Midtown_Pallet_Red_V2",true},
        {new Color32(156, 113, 70, 255), "Midtown_Pallet_Brown_V4",true},
        {new Color32(141, 98, 53, 255), "Midtown_Pallet_Brown_V2",true},
        {new Color32(229, 224, 202, 255), "Midtown_Pallet_Cream_V4",true},
        {new Color32(239, 236, 217, 255), "Midtown_Pallet_Cream_V2",true},
        {new Color32(189, 101, 79, 255), "Midtown_Pallet_Brown_V6",true},
        {new Color32(255, 250, 169, 255), "Midtown_Pallet_Yellow_V5",true},
        {new Color32(77, 122, 101, 255), "Midtown_Pallet_Green_V11",true},
        {new Color32(247, 230, 88, 255), "Midtown_Pallet_Yellow_V3",true},
        {new Color32(238, 242, 130, 255), "Midtown_Pallet_Yellow_V1",true},
        {new Color32(72, 154, 20, 255), "Midtown_Pallet_Green_V3",true},
        {new Color32(114, 201, 61, 255), "Midtown_Pallet_Green_V1",true},
        {new Color32(209, 197, 173, 255), "Midtown_Pallet_Beige_V3",true},
        {new Color32(234, 220, 194, 255), "Midtown_Pallet_Beige_V1",true},
        {new Color32(94, 55, 24, 255), "Midtown_Pallet_Brown_V7",true},
        {new Color32(92, 181, 199, 255), "Midtown_Pallet_Blue_V8",true},
        {new Color32(175, 80, 84, 255), "Midtown_Pallet_Red_V9",true},
        {new Color32(245, 204, 13, 255), "Midtown_Pallet_Yellow_V4",true},
        {new Color32(235, 241, 79, 255), "Midtown_Pallet_Yellow_V2",true},
        {new Color32(59, 135, 13, 255), "Midtown_Pallet_Green_V4",true},
        {new Color32(93, 177, 40, 255), "Midtown_Pallet_Green_V2",true},
        {new Color32(192, 178, 151, 255), "Midtown_Pallet_Beige_V4",true},
        {new Color32(224, 208, 183, 255), "Midtown_Pallet_Beige_V2",true},
        {new Color32(249, 130, 234, 255), "Midtown_Pallet_Pink_V1",true},
        {new Color32(117, 162, 141, 255), "Midtown_Pallet_Green_V9",true},
        {new Color32(85, 191, 125, 255), "Midtown_Pallet_Green_V7",true},
        {new Color32(254, 174, 49, 255), "Midtown_Pallet_Orange_V3",true},
        {new Color32(250, 185, 81, 255), "Midtown_Pallet_Orange_V1",true},
        {new Color32(19, 114, 134, 255), "Midtown_Pallet_Blue_V3",true},
        {new Color32(67, 179, 201, 255), "Midtown_Pallet_Blue_V1",true},
        {new Color32(192, 191, 187, 255), "Midtown_Pallet_Grey_V3",true},
        {new Color32(215, 214, 210, 255), "Midtown_Pallet_Grey_V1",true},
        {new Color32(255, 176, 245, 255), "Midtown_Pallet_Pink_V2",true},
        {new Color32(134, 207, 161, 255), "Midtown_Pallet_Green_V10",true},
        {new Color32(122, 189, 146, 255), "Midtown_Pallet_Green_V8",true},
        {new Color32(255, 156, 0, 255), "Midtown_Pallet_Orange_V4",true},
        {new Color32(247, 171, 51, 255), "Midtown_Pallet_Orange_V2",true},
        {new Color32(28, 99, 117, 255), "Midtown_Pallet_Blue_V4",true},
        {new Color32(47, 175, 184, 255), "Midtown_Pallet_Blue_V2",true},
        {new Color32(210, 207, 202, 255), "Midtown_Pallet_Grey_V4",true},
        {new Color32(204, 203, 199, 255), "Midtown_Pallet_Grey_V2",true},
        {new Color32(254, 242, 0, 255), "Midtown_Pallet_Yellow_V6",true},
        {new Color32(155, 235, 236, 255), "Midtown_Pallet_Blue_V7",true},
        {new Color32(38, 153, 60, 255), "Midtown_Pallet_Green_V6",true},
        {new Color32(72, 125, 83, 255), "Midtown_Pallet_Green_V5",true},
        {new Color32(113, 89, 137, 255), "Midtown_Pallet_Purple_V1",true},
        {new Color32(255, 255, 255, 255), "Midtown_Pallet_White_V1",true},
        {new Color32(199, 179, 155, 255), "Midtown_Pallet_Beige_V5",true},
        {new Color32(105, 103, 104, 255), "Midtown_Pallet_Grey_V7",true},
        {new Color32(170, 168, 169, 255), "Midtown_Pallet_Grey_V5",true},
        {new Color32(1, 255, 255, 255), "Midtown_Pallet_Blue_V9",true},
        {new Color32(13, 62, 155, 255), "Midtown_Pallet_Blue_V6",true},
        {new Color32(0, 0, 0, 255), "Midtown_Pallet_Grey_V9",true},
        {new Color32(46, 86, 158, 255), "Midtown_Pallet_Blue_V5",true},
        {new Color32(70, 55, 86, 255), "Midtown_Pallet_Purple_V2",true},
        {new Color32(112, 117, 113, 255), "Midtown_Pallet_Beige_V7",true},
        {new Color32(153, 134, 117, 255), "Midtown_Pallet_Beige_V6",true},
        {new Color32(71, 71, 71, 255), "Midtown_Pallet_Grey_V8",true},
        {new Color32(138, 138, 138, 255), "Midtown_Pallet_Grey_V6",true},
        {new Color32(237, 27, 36, 255), "Midtown_Pallet_Red_V10",true},
        {new Color32(40, 175, 168, 255), "Midtown_Pallet_Beige_V8",true},
        {new Color32(0, 110, 101, 255), "Midtown_Pallet_Yellow_V7",true},
        {new Color32(221, 144, 28, 255), "Midtown_Pallet_Red_V11",true},
        {new Color32(168, 123, 192, 255), "Midtown_Pallet_Purple_V3",true},
        {new Color32(242, 108, 79, 255), "Midtown_Pallet_Yellow_V8",true},
        {new Color32(255, 180, 78, 255), "Midtown_Pallet_Blue_V11",true},
        {new Color32(237, 182, 125, 255), "Midtown_Pallet_Blue_V10",true},
    };

    public string Theme;
    /// <summary>
    /// A scratch field reused as the out target of the indexer.
    /// </summary>
    Color32 returned;

    /// <summary>
    /// The key is GetHash of the key color and the value is the resolved output color.
    /// </summary>
    Dictionary<int, Color32> Cache = new Dictionary<int, Color32>();
    
    [SerializeField]
    public List<KeyValue> kvList = new List<KeyValue>();

    /// <summary>
    /// Shared by all instances and rebuilt by ToKey on every SelectNewItem call.
    /// </summary>
    private static ObjectKey staticKey;
    /// <summary>
    /// Items already picked during the current cache build, passed to the catalog lookup.
    /// GenerateCache clears the list, but Add does not, so later additions extend it.
    /// </summary>
    readonly List<ItemCatalog.Item> AS = new List<ItemCatalog.Item>();

    public ColorDictionary()
    {
        Theme = "Default";
    }
    /// <summary>
    /// Entries are added uncached because Theme is not set yet at this point.
    /// </summary>
    public ColorDictionary(ComplexMeshColor.ColorDict dict) {
        foreach(var KV in dict.kvList)
        {
            Add(KV.key,KV.Value,false);
        }
        Theme = dict.Theme;
        // GenerateCache overwrites Theme with ThemeManager.Theme before resolving, so lookups use
        // the manager's theme rather than dict.Theme.
        GenerateCache();
    }

    public override string ToString() {
        string Build = "ColorDict [ ";
        for(int i=0;i<kvList.Count;i++) {
            // Each entry shows its hash, its cached output (white if uncached) and the color of
            // its selected item.
            Build += $"[{GetHash(kvList[i].Key)} => {this[kvList[i].Key]} real = {(kvList[i].CurrentlySelected != null ? kvList[i].CurrentlySelected.Color.ToString() : "Null")}] ";
        }
        Build += "]";
        return Build;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return kvList.GetEnumerator();
    }

    public IEnumerator<KeyValue> GetEnumerator()
    {
        return kvList.GetEnumerator();
    }

    /// <summary>
    /// Packs the channels into one int with alpha in the top byte and red in the low byte. For
    /// example, (248,102,102,255) gives 0xFF6666F8; any alpha of 128 or more gives a negative
    /// value.
    /// </summary>
    public static int GetHash(Color32 c) => c.a << 24 | c.b << 16 | c.g << 8 | c.r;

    /// <summary>
    /// Reads the cache only. A missing key returns white, which converts to (255,255,255,255).
    /// </summary>
    public virtual Color32 this[Color32 c] {
        get {
            if (Cache.TryGetValue(GetHash(c), out returned))
                return returned;

            return Color.white;
        }
    }    

    /// <summary>
    /// Gated on Contains, so an entry in kvList that is not cached yet returns "" here. An absent
    /// key also returns "".
    /// </summary>
    public string GetValue(Color32 key) {
        if(Contains(key) == false) {
            return "";
        }
        for(int i=0;i<kvList.Count;i++) {
            if (kvList[i].Key.ColorEquals(key))
                return kvList[i].Value;
        }
        return "";
    }

    public int Count => kvList.Count;


    /// <summary>
    /// Unsubscribes every entry from its item before the lists are emptied.
    /// </summary>
    public void Clear() {
        for(int i=0;i<kvList.Count;i++) {
            Dispose(kvList[i]);
        }
        kvList.Clear();
        Cache.Clear();
    }
    public bool Contains(Color32 c) => Cache.ContainsKey(GetHash(c));

    /// <summary>
    /// Drops only the first matching entry. The cache slot for the color is removed even when no
    /// entry matched.
    /// </summary>
    public void Remove(Color32 c) {
        KeyValue item = null;
        for (int i = 0; i < kvList.Count; i++) {
            if(kvList[i].Key.ColorEquals(c)) {
                item = kvList[i];
                break;
            }
        }
        if (item != null) {
            Dispose(item);
            kvList.Remove(item);
        }
        Cache.Remove(GetHash(c));
    }


    /// <summary>
    /// Duplicates are detected through Cache. A key added with autoCache false is not seen by
    /// Contains until GenerateCache runs.
    /// </summary>
    public void Add(Color32 key, string value ,bool autoCache = true) {
        if (Contains(key))
            return;

        var kv = new KeyValue(key, value);
        kvList.Add(kv);
        if (autoCache)
            CacheColor(kv);
    }

    /// <summary>
    /// Stores a copy, so entries of a source dictionary stay separate objects.
    /// </summary>
    public void Add(KeyValue item) {
        if (Contains(item.Key))
            return;

        var kv = new KeyValue(item);
        kvList.Add(kv);
        // The copied selection is cached as is and subscribed here, as SelectNewItem does; an entry
        // without a selection gets no cache slot.
        if (kv.CurrentlySelected != null)
        {
            Cache.Add(GetHash(kv.Key), kv.CurrentlySelected.Color);
            kv.CurrentlySelected.Sub(InvokeRPIChange);
        }
    }

    /// <summary>
    /// Existing entries are dropped through Clear, so their subscriptions end.
    /// </summary>
    public void CopyFrom(ColorDictionary d) {
        Clear();

        foreach(var item in d.kvList) {
            Add(item);
        }
    }

    /// <summary>
    /// Builds the catalog key as Theme + "_" + Value; for example, "Default" and
    /// "Midtown_Pallet_Red_V7" give "Default_Midtown_Pallet_Red_V7". The subscription moves from
    /// the old item to the new one only when the item changed. The method returns the item's color,
    /// or white when the name is empty or no item is found.
    /// </summary>
    private Color32 SelectNewItem(KeyValue kv, List<ItemCatalog.Item> AlreadySelected) {
        if(string.IsNullOrEmpty(kv.Value) == false) {
            staticKey.ToKey(Theme +"_" + kv.Value);

            ItemCatalog.Catalog<Rampage_PalletItem>.GetInstance("RPI").GetItem(ref staticKey, out Rampage_PalletItem item, true, AlreadySelected);

            if (kv.CurrentlySelected != item) {

                if (kv.CurrentlySelected != null)
                    kv.CurrentlySelected.UnSub(InvokeRPIChange);
                kv.CurrentlySelected = item;

                if (kv.CurrentlySelected != null)
                {
                    kv.CurrentlySelected.Sub(InvokeRPIChange);
                }
                else
                {
                    DC.Error("Cannot find RPI " + staticKey, DC.Person.All, "Coloring");
                }
            }
            // Recorded whether or not it changed, so this build hands it to no other entry.
            if (kv.CurrentlySelected != null)
            {
                AlreadySelected?.Add(kv.CurrentlySelected);
                return kv.CurrentlySelected.Color;
            }
        }
        return Color.white;
    }

    /// <summary>
    /// Only ends the subscription. The entry stays in kvList.
    /// </summary>
    public void Dispose(KeyValue kv) => kv.CurrentlySelected?.UnSub(InvokeRPIChange);

    /// <summary>
    /// Theme is set before any entry resolves, and AS is emptied so each rebuild starts with no
    /// picks.
    /// </summary>
    public void GenerateCache() {
        Theme = ThemeManager.Theme;
        Cache.Clear();
        AS.Clear();


        for (int i = 0; i < kvList.Count; i++) {
            CacheColor(kvList[i]);
        }
    }

    private void CacheColor(KeyValue kv){
        // Dictionary.Add throws on a duplicate hash, so kvList must not hold two equal key colors
        // when the cache is rebuilt.
        Cache.Add(GetHash(kv.Key),SelectNewItem(kv,AS));
    }


    /// <summary>
    /// Raised whenever any subscribed pallet item calls back.
    /// </summary>
    public event Action OnRPIChange;
    public void InvokeRPIChange() => OnRPIChange?.Invoke();
}
