/*
 * Reads and writes a collection of placed items, shared item references and selection groups, and
 * turns a collection into range-activated links in the world. CreateItems walks the groups,
 * starting from group 0, and keeps the items whose group was reached. Instance then makes one
 * CreateOnRangeLink for each kept item, at the collection's world matrix multiplied by the item's
 * TRS. Each link widens its bounds and registers either with the range job list or with the
 * generator for its block. It builds its controller the first time it becomes active, and enables
 * or disables that controller after that. BasicController wraps a Shatter_COR instance and passes
 * enable, disable and remote calls on to it.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace Shatter
{
    public class DefinitionCollection : IDeserialize {
        
        /// <summary>
        /// Gives read access to a world position.
        /// </summary>
        public interface ICreateCorLinks
        {
            Vector3 position
            {
                get;
            }
        }
       
        /// <summary>
        /// Connects one placed item to its controller, creating the controller lazily the first
        /// time the link becomes active.
        /// </summary>
        public class CreateOnRangeLink : ICreateOnRange, IRemoteCall
        {
            #region Functions
            /// <summary>
            /// Stays null until the first activation, so the properties that read it are only valid
            /// once the link has been active.
            /// </summary>
            BasicController Controller;

            /// <summary>
            /// Holds the item's world-space bounds before widening; they are used for MarkBounds.
            /// </summary>
            Bounds grid;
            WeakReference reference;
            Matrix4x4 pos;

            /// <summary>
            /// Ensures MarkBounds is called once per link, even though the link can be activated
            /// many times.
            /// </summary>
            bool didMark;

            Shatter_COR Cor;

            /// <summary>
            /// Holds the node in the range job list while the link is subscribed, and null when it
            /// is not; SetThreadSub uses it to add or remove the link.
            /// </summary>
            LinkedListNode<ICreateOnRange> node;
            public bool ActiveThreadState;
            public Vector3 position
            {
                get { return Controller.instance.position; }
            }

            public Vector3 avgPosition
            {
                get { return Controller.instance.Instance.AverageCenter(); }
            }

            public Definition.BuildingType CollisionType
            {
                get { return Controller.instance.LoadedDefinition.PropertyMask; }
            }

            public int Score
            {
                // Score is the definition's per-chunk score times the number of attached chunks;
                // for example, 10 per chunk with 7 attached gives 70.
                get { return Controller.instance.LoadedDefinition.ScorePerChunk * Controller.instance.Instance.CountAttached(); }
            }

            public bool ValidTarget
            {
                get { return Controller != null; }
            }

            public string name
            {
                get {
                    // Returns "NULL" when no controller or instance has been created yet.
                    if (Controller != null && Controller.instance != null)
                        return Controller.instance.LoadedDefinition.name;
                    return "NULL";
                }
            }

            public ushort id
            {
                get;
                set;
            }

            public bool AllowRespawn
            {
                get { return true; }
            }
        


            public void RemoteCall(string Event, ushort InnerID = 0, IMessenger player = null, System.Collections.IDictionary data = null)
            {
                // On "Respawn" an active link is turned off, its nodes are regenerated, and it is
                // turned on again. Setting the flag to true first makes SetActive(false) go
                // through and call OnDisable; clearing it afterwards makes SetActive(true) call
                // OnEnable on the existing controller.
                if (Event == "Respawn") {
                    if (ActiveThreadState)
                    {
                        ActiveThreadState = true;
                        SetActive(false);
                        Controller.instance.RegenerateNodes();
                        ActiveThreadState = false;
                        SetActive(true);
                    }
                    else if (Controller != null)
                    {
                        Controller.instance.RegenerateNodes();
                    }
                }

                // Every event, including "Respawn", is then passed on to the instance whenever a
                // controller exists.
                if (Controller != null)
                    Controller.instance.RemoteCall(Event, InnerID, player, data);
            }


            public Bounds bounds
            {
                get;
                private set;
            }

            public CreateOnRangeLink(WeakReference reference, Bounds b, Matrix4x4 pos, ushort ID)
            {
                id = ID;
                this.pos = pos;
                this.reference = reference;
                // Converts the item's local bounds into world space with the item's matrix before
                // the range is derived from them.
                b = Rampage_Tools.LocalBoundsToWorld(b, pos);
                grid = b;

                // The activation range takes the world extents times 2 as its size when the x
                // extent is over 100, else times 4, as the view ranges do; an x extent of 50 gives
                // a range 200 wide, one of 150 gives 300.
                bounds = new Bounds(b.center, b.extents * (b.extents.x  > 100 ? 2 : 4));
                // While playing outside network mode, links whose widened x extent is over 300
                // join the range job list, and smaller ones subscribe to the generator for the
                // block at the matrix's translation (the origin transformed by pos); otherwise the
                // link is activated straight away.
                if (Application.isPlaying && !EventBroadcaster.isNetwork)
                {
                    if (bounds.extents.x > 300)
                    {
                        SetThreadSub(true);
                    }
                    else {
                        Generator.active.SubforBlock(this, pos.MultiplyPoint3x4(Vector3.zero));
                    }
                }
                else {
                    ActiveThreadState = false;
                    SetActive(true);
                }
            }

            List<UnityEngine.MonoBehaviour> Extra = new List<UnityEngine.MonoBehaviour>();

            /// <summary>
            /// Destroys the controller if one exists, leaves the job list, and unsubscribes from
            /// the generator at the same point used in the constructor.
            /// </summary>
            public void Clean()
            {
                if (Controller != null)
                    Controller.Destroy();
                SetThreadSub(false);
                if (Generator.active != null)
                    Generator.active.UnSubforBlock(this, pos.MultiplyPoint3x4(Vector3.zero));
            }

            public void SetThreadSub(bool sub)
            {
                // Adding or removing again has no effect, because the node field records whether
                // the link is already in the list.
                if (sub && node == null)
                {
                    node = Jobs.Manager.CreateOnRangeJob.Add(this);
                }
                else if (!sub && node != null)
                {
                    Jobs.Manager.CreateOnRangeJob.Remove(node);
                    node = null;
                }
            }

            bool inRange;
            /// <summary>
            /// True when the camera has come into or gone out of range since the last check;
            /// DoToggle then applies it, as CreateOnRangeShatter does.
            /// </summary>
            public bool CheckToggle()
            {
                bool seen = CameraRampage.Instance.BoundsInPlanes(bounds);
                if (seen == inRange)
                    return false;
                inRange = seen;
                return true;
            }

            public void DoToggle()
            {
                SetActive(inRange);
            }

            /// <summary>
            /// Returns early when the state is unchanged, so OnEnable and OnDisable run only on a
            /// real transition.
            /// </summary>
            public void SetActive(bool t)
            {
                if (ActiveThreadState == t)
                    return;
                ActiveThreadState = t;
                if (ActiveThreadState)
                {
                    if (Controller == null)
                    {
                        // The controller type depends on the object behind the weak reference: a
                        // Definition, a coin placeholder or an ability box placeholder; any other
                        // object is logged and an exception is thrown.
                        var res = WeakReference.getObject<IDeserialize>(reference);
                        if (res is Definition)
                        {
                            Controller = new BasicController(reference, id, (Definition)res, pos);
                        }
                        else if (res is CoinPlaceholder)
                        {
                            Controller = new CoinController(reference, (CoinPlaceholder)res, id, pos);
                     
                        }
                        else if (res is AbilityBoxPlaceholder)
                        {
                            Controller = new AbilityBoxController(reference, (AbilityBoxPlaceholder)res, id, pos);
                        }
                        else {
                            Debug.LogError("Bad reference" + res.name);
                            throw new Exception("Bad Reference" + res.name);
                        }
                    }
                    else
                    {
                        // A new BasicController already calls OnEnable in its constructor, so
                        // OnEnable is called here only when an existing controller is reused.
                        Controller.OnEnable();
                    }   
                    // Definitions whose property mask includes MarkBounds mark the unwidened grid
                    // bounds with the generator once per link.
                    if ((Controller.instance.LoadedDefinition.PropertyMask & Definition.BuildingType.MarkBounds) == Definition.BuildingType.MarkBounds && !didMark)
                    {
                        didMark = true;
                        if (Generator.active != null)
                            Generator.active.MarkBounds(grid, false, true);
                    }
                }
                else
                {
                if (Controller != null)
                    Controller.OnDisable();
                }
            }
            #endregion
        }

        public class Instance
        {

            /// <summary>
            /// Holds one link per selected item; each link's id is its index in the selected list,
            /// not in Items.
            /// </summary>
            public CreateOnRangeLink[] Cors;

            public Instance(DefinitionCollection def, Matrix4x4 LTW)
            {
                List<Item> items = def.CreateItems();
                Cors = new CreateOnRangeLink[items.Count];
                Item item;
                for (int i = 0; i < Cors.Length; i++)
                {
                    item = items[i];

                    // The item's TRS is multiplied by the collection's local-to-world matrix, so
                    // items follow wherever the collection is placed.
                    Cors[i] = new CreateOnRangeLink(def.ItemReferences[item.ItemRef], item.bounds, LTW * item.TRS, (ushort)i);

                }
            }

            public void Clean()
            {
                for (int i = 0; i < Cors.Length; i++)
                {
                    Cors[i].Clean();
                }
            }

        }

        public string name { get; set; }

        public UnityEngine.Vector3[] StartPosition;
        public Item[] Items;
        public WeakReference[] ItemReferences;
        public Group[] Groups;

        public int FileSize
        {
            get
            {
                int FileSize = 0;
                // The size is 12 bytes per start position plus a 1-byte count. The count is
                // written as a byte, so it only represents 0 to 255 entries.
                FileSize += ((byte)StartPosition.Length * 3 * 4) + 1;
                // 2 bytes hold the ushort item count.
                FileSize += 2;
                for (int i = 0; i < Items.Length; i++) {
                    FileSize += Items[i].FileSize;
                }
                // 2 bytes hold the ushort reference count.
                FileSize += 2;
                for (int i = 0; i < ItemReferences.Length; i++)
                {
                    FileSize += ItemReferences[i].FileSize;
                }
                // 1 byte holds the group count.
                FileSize++;
                for (int i = 0; i < Groups.Length; i++)
                {
                    FileSize += Groups[i].FileSize;
                }
                return FileSize;
            }
        }

        /// <summary>
        /// The write order must match Deserialize: a byte count and the start positions, a ushort
        /// count and the items, a ushort count and the references, then a byte count and the
        /// groups.
        /// </summary>
        public void Serialize(byte[] stream, ref int index)
        {
            Converter.Include(stream, (byte)StartPosition.Length, ref index);
            for (int i = 0; i < StartPosition.Length; i++)
            {
                StartPosition[i].Serialize(stream, ref index);
            }
            Converter.Include(stream, (UInt16)Items.Length, ref index);
            for (int i = 0; i < Items.Length; i++)
            {
                Items[i].Serialize(stream, ref index);
            }
            Converter.Include(stream, (UInt16)ItemReferences.Length, ref index);
            for (int i = 0; i < ItemReferences.Length; i++)
            {
                ItemReferences[i].Serialize(stream, ref index);
            }
            Converter.Include(stream, (byte)Groups.Length, ref index);
            for (int i = 0; i < Groups.Length; i++)
            {
                Groups[i].Serialize(stream, ref index);
            }
        }

        public void Deserialize(byte[] stream, ref int index)
        {
            // The counts are read in the same widths they are written in, and index advances past
            // each field.
            StartPosition = new Vector3[stream[index++]];
            for (int i = 0; i < StartPosition.Length; i++)
            {
                Extentions.Deserialize(stream, ref StartPosition[i], ref index);
            }
            Items = new Item[Converter.ToUInt16(stream, ref index)];
            for (int i = 0; i < Items.Length; i++)
            {
                Items[i] = new Item(stream, ref index);
            }
            ItemReferences = new WeakReference[Converter.ToUInt16(stream, ref index)];
            for (int i = 0; i < ItemReferences.Length; i++)
            {
                ItemReferences[i] = new WeakReference(stream, ref index);
            }
            Groups = new Group[stream[index++]];
            for (int i = 0; i < Groups.Length; i++)
            {
                Groups[i] = new Group(stream, ref index);
            }
        }

        public static DefinitionCollection Create()
        {
            return new DefinitionCollection();
        }

        public List<Item> CreateItems()
        {
            List<Item> items = new List<Item>();


            // The list works as a queue of reached group ids, seeded with 0. The loop rereads
            // Count, so ids added during the walk are visited as well, and the Contains check
            // keeps each id in the queue once. For example, if group 0 is SelectOne with sub ids 3
            // and 5 and picks 5, then group 5 is visited next.
            List<byte> groups = new List<byte>();
            groups.Add(0);
            for (int i = 0; i < groups.Count; i++)
            {
                // Every group whose id matches is selected, so two groups that share an id both
                // add their picks.
                for (int j = 0; j < Groups.Length; j++)
                {
                    if (Groups[j].id == groups[i])
                    {
                        List<byte> list = Groups[j].Select();
                        if (list != null)
                        {
                            for (int k = 0; k < list.Count; k++)
                            {
                                if (!groups.Contains(list[k]))
                                    groups.Add(list[k]);
                            }
                        }

                    }
                }
            }
            Dictionary<byte, int> counter = new Dictionary<byte, int>();
            for (int i = 0; i < Items.Length; i++)
            {
                if (counter.ContainsKey(Items[i].GroupID))
                {
                    counter[Items[i].GroupID]++;
                }
                else
                {
                    counter.Add(Items[i].GroupID, 1);
                }

                // Only items whose group was reached are kept; items in group 0 are kept every
                // time.
                if (groups.Contains(Items[i].GroupID))
                    items.Add(Items[i]);
            }
            return items;
        }
       
        public class Group {
            public enum GroupType
            {
                SelectOne,
                Banksy,
            }
            public byte id;
            public List<byte> SubIds;
            public GroupType SelectionType;

            public int FileSize {
                get
                {
                    // The size is 1 byte each for id, selection type and count, plus 1 byte per
                    // sub id; the count is written as a byte.
                    return 1 + 1 + 1 + SubIds.Count;
                }
            }

            public void Serialize(byte[] stream, ref int index)
            {
                Converter.Include(stream, id, ref index);
                Converter.Include(stream, (byte)SelectionType, ref index);
                Converter.Include(stream, (byte)SubIds.Count, ref index);
                for (int i = 0; i < SubIds.Count; i++) {
                    Converter.Include(stream, SubIds[i], ref index);
                }
            }

            public Group()
            {
            }

            public Group(byte[] stream, ref int index)
            {
                Deserialize(stream, ref index);
            }

            public void Deserialize(byte[] stream, ref int index)
            {
                id = stream[index++];
                SelectionType = (GroupType)stream[index++];
                byte size = stream[index++];
                SubIds = new List<byte>(size);
                for (int i = 0; i < size; i++)
                {
                    SubIds.Add(stream[index++]);
                }
            }

            public List<byte> Select()
            {

                // Returns null when there are no sub ids, and CreateItems skips a null result.
                if (SubIds.Count == 0)
                    return null;
                List<byte> returnGroup = new List<byte>();
                switch (SelectionType) {
                    case GroupType.SelectOne:
                        // The integer overload of Random.Range excludes the upper bound, so one
                        // valid index from 0 to Count-1 is picked.
                        returnGroup.Add(SubIds[UnityEngine.Random.Range(0, SubIds.Count)]);
                        break;
                    case GroupType.Banksy:

                        // Banksy selects every sub id, but only when the current character's dev
                        // name matches this value; otherwise it returns an empty list and no
                        // further groups are reached.
                        if (Tools_Shared.FastEquals(CharacterManager.Current.devName, "022_Coinbox"))
                        {
                            for (int i = 0; i < SubIds.Count; i++)
                            {
                                returnGroup.Add(SubIds[i]);
                            }
                        }
                        break;
                }
                return returnGroup;
            }
        }

        public class Item
        {
            public ushort ItemRef;
            public byte GroupID;
            public Bounds bounds;
            public Matrix4x4 TRS;
            public Item()
            {

            }
            public int FileSize
            {
                get
                {
                    // The size is 1 byte for GroupID, 2 for ItemRef, and 36 + 24 for the matrix
                    // and the two vectors written in between.
                    return 1 + 2 + 36 + 24;
                }
            }

            public void Serialize(byte[] stream, ref int index)
            {
                Converter.Include(stream, GroupID, ref index);
                TRS.Serialize(stream, ref index);
                bounds.center.Serialize(stream, ref index);
                (bounds.extents * 2).Serialize(stream, ref index);
                Converter.Include(stream, ItemRef, ref index);
            }
            public Item(byte[] stream, ref int index)
            {
                Deserialize(stream, ref index);
            }
            public void Deserialize(byte[] stream, ref int index)
            {
                GroupID = stream[index++];
                Extentions.Deserialize(stream, out TRS, ref index);
                Vector3 c, e;
                c = e = Vector3.zero;
                Extentions.Deserialize(stream, ref c, ref index);
                Extentions.Deserialize(stream, ref e, ref index);
                bounds = new Bounds(c, e);
                ItemRef = Converter.ToUInt16(stream, ref index);
            }
        }
    }
    /// <summary>
    /// Owns one Shatter_COR instance and maps the link's lifecycle onto it: construction creates
    /// and enables it, OnEnable and OnDisable activate and deactivate it, and Destroy tears it
    /// down.
    /// </summary>
    public class BasicController
    {

        public Shatter_COR instance;
        public Definition LoadedDef;

        public void Destroy()
        {
            // Destroy calls OnDisable and then OnDestroy, and does nothing when no instance
            // exists.
            if (instance != null)
            {
                OnDisable();
                OnDestroy();
            }
        }
        public virtual Vector3 position
        {
            get { return instance.position; }
        }


        public virtual void OnDestroy()
        {
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnEnable()
        {
            instance.Activate();
        }

        public virtual void OnDisable()
        {
            instance.Deactivate();
        }

        public BasicController(WeakReference reference, ushort id, Definition def, Matrix4x4 pos)
        {
            // The instance gets a back-reference to this controller and the link's id. OnCreate
            // runs before OnEnable, so subclasses can set up before the first activation.
            instance = new Shatter_COR(def, pos, this);
            instance.id = id;
            OnCreate();
            OnEnable();
        }

        public virtual void RemoteCall(String command, ushort InnerID, IMessenger player, System.Collections.IDictionary data)
        {
        }
    }
}
