/*
 * Loads and saves a composite object built from placed configs (ConfigInstance) and turns it into
 * one flat table of chunks. Each chunk in the table carries its start matrix, its merged property
 * lookup and its vertex and triangle offsets. GenerateChunks must run before anything reads Info;
 * ChunkReferences and Claim run it on demand and it then derives the support and connection
 * structure. Instances are drawn either as one combined Mesh each, pooled through Claim and
 * Return, or as per-chunk NodeInfo pieces of the shared Renderer. The bounds come only from
 * Serialize or Deserialize.
 */
namespace Shatter
{
    using Shatter.Chunks;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using WeakReference = global::WeakReference;

    public class Definition : IDeserialize
    {
        /// <summary>
        /// One entry per placed config; Serialize writes the count as one byte, which FileSize
        /// enforces by throwing above 255.
        /// </summary>
        ConfigInstance[] References;
        /// <summary>
        /// An override whose Index equals a flattened chunk index applies to that chunk in
        /// GeneratePropertyLookup; entries with Index 255 are gathered into OverallProperties by
        /// GenerateStructure.
        /// </summary>
        PropertyOverrides[] Overrides;

        /// <summary>
        /// Null until GenerateChunks runs.
        /// </summary>
        InstanceInfo Info;
        Instance temp;
        /// <summary>
        /// Instances handed back through Instance.Return wait here so Claim can reuse them with
        /// their mesh already built.
        /// </summary>
        Queue<Instance> Pool = new Queue<Instance>();
		
		/// <summary>
		/// Used for Reflection in Unity
		/// </summary>
		public Definition()
		{
			
		}

        /// <summary>
        /// Builds the chunk table at once, so every reference must resolve to a loaded config here;
        /// bounds stay unset until Serialize runs.
        /// </summary>
        public Definition(ConfigInstance[] configs)
        {
            References = configs;
            Overrides = new PropertyOverrides[0];
            GenerateChunks();
        }
        
        public Definition(byte[] stream, ref int index)
        {
            this.Deserialize(stream, ref index);
        }

        /// <summary>
        /// Mirrors Serialize: one byte for the reference count, each reference's size, 24 bytes for
        /// the bounds center and size (two Vector3 values of three 4-byte floats), one byte for the
        /// override count, then each override's size.
        /// </summary>
        public int FileSize
        {
            get
            {
                //defintion data
                if (References.Length > 255)
                    throw new Exception("Too many references for Definition!");

                int size = 1;
                //configs ref data
                for (int i = 0; i < References.Length; i++)
                {
                    size += References[i].FileSize;
                }
                //bounds
                size += 12;
                size += 12;
                //overrides
                size++;
                for (int i = 0; i < Overrides.Length; i++)
                {
                    size += Overrides[i].FileSize;
                }
                return size;
            }
        }

        public Bounds bounds
        {
            get;
            private set;
        }

        #region Shared Renderer

        /// <summary>
        /// Set to the resource path when loaded through a WeakReference, or by a placeholder.
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Bit flags stored in PropertyMask; the values are powers of two so several combine, e.g.
        /// 1 | 4 = 5 means MarkBounds and NoCollision.
        /// </summary>
        [Flags]
        public enum BuildingType
        {
            MarkBounds = 1,
            Indestructable = 2,
            NoCollision = 4,
            DontRespawn = 8,
        }

        /// <summary>
        /// Definition-wide values, filled by GenerateChunks.
        /// </summary>
        public BuildingType PropertyMask;
        /// <summary>
        /// Taken from the ScorePerChunk property among the index-255 overrides; stays 0 when that
        /// property is absent.
        /// </summary>
        public int ScorePerChunk;
        public Chunks.Properties.PropertyArray OverallProperties;
        /// <summary>
        /// Flattened chunk indices whose TypeMask has bit 1 set.
        /// </summary>
        public List<int> SupportChunks;

        /// <summary>
        /// The first read calls GenerateChunks, which resolves every referenced config through
        /// Loaded.
        /// </summary>
        public ChunkReference[] ChunkReferences
        {
            get
            {
                if (Info == null)
                    GenerateChunks();
                return Info.Chunks;
            }
        }

        /// <summary>
        /// The property a chunk ends up with after defaults and overrides, or null.
        /// </summary>
        public T GetProperty<T>(int chunk, Chunks.Properties.Property.ID id) where T : Chunks.Properties.Property
        {
            // Looks only in the chunk's merged lookup, so a property stored under this id with a
            // type other than T gives null instead of throwing.
            return ChunkReferences[chunk].GetProperty(id) as T;
        }

        #endregion Shared Renderer

        public void Serialize(byte[] stream, ref int index)
        {
            // Layout: reference count byte, each ConfigInstance, bounds center and size, override
            // count byte, each override; Deserialize reads the same order.
            stream.Include((byte)References.Length, ref index);
            
            // First pass: every vertex of every chunk is placed as GenerateChunks places it and
            // averaged into a center.
            Vector3 center = Vector3.zero;
            Vector3 point;
            int d = 0;
            for (int i = 0; i < References.Length; i++)
            {
                References[i].Serialize(stream, ref index);

                for(int j = 0; j < References[i].Loaded.Collection.Count; j++)
                {
                    for(int k = 0; k < References[i].Loaded.Collection[j].Vertex.Length; k++)
                    {
                        d++;
                        // Composing the two matrices and mapping the origin gives the reference
                        // TRS applied to Vertex + LocalPosition; with an identity TRS, vertex
                        // (1,0,0) and LocalPosition (0,2,0) give (1,2,0).
                        point = (References[i].TRS * Matrix4x4.TRS(
                            References[i].Loaded.Collection[j].Vertex[k].Vertex +
                            References[i].Loaded.Collection[j].LocalPosition,
                            Quaternion.identity, Vector3.one)).MultiplyPoint3x4(Vector3.zero);
                        center += point;
                    }
                }
            }
            center /= d;

            // Second pass grows a one-unit box at the mean center to take in every placed vertex,
            // so the bounds are at least one unit on each axis.
            Bounds creator = new Bounds(center, Vector3.one);
            
            for(int i = 0; i < References.Length; i++)
            {
                for (int j = 0; j < References[i].Loaded.Collection.Count; j++)
                {
                    for (int k = 0; k < References[i].Loaded.Collection[j].Vertex.Length; k++)
                    {
                        point = (References[i].TRS * Matrix4x4.TRS(
                            References[i].Loaded.Collection[j].Vertex[k].Vertex +
                            References[i].Loaded.Collection[j].LocalPosition, 
                            Quaternion.identity, Vector3.one)).MultiplyPoint3x4(Vector3.zero);
                        creator.Encapsulate(point);
                    }
                }
            }

            // Written as center then full size; Deserialize passes the size straight to the Bounds
            // constructor. A definition built from configs takes the same bounds.
            bounds = creator;
            creator.center.Serialize(stream, ref index);
            (creator.extents * 2).Serialize(stream, ref index);

            stream.Include((byte)Overrides.Length, ref index);
            for(int i = 0; i < Overrides.Length; i++)
            {
                Overrides[i].Serialize(stream, ref index);
            }
        }

        public void Deserialize(byte[] stream, ref int index)
        {
            // Reading at or past the end of the stream returns at once, leaving the definition
            // with no references, overrides or bounds.
            if(stream.Length <= index)
            {
                return;
            }


            References = new ConfigInstance[stream[index++]];

            for(int i = 0; i < References.Length; i++)
            {
                References[i] = new ConfigInstance(stream, ref index);
            }
            
            Vector3 center = Vector3.zero, size = Vector3.zero;

            // Center then size, as Serialize writes them; Bounds takes the full size, not the
            // extents.
            Extentions.Deserialize(stream, ref center, ref index);
            Extentions.Deserialize(stream, ref size, ref index);

            bounds = new Bounds(center, size);

            Overrides = new PropertyOverrides[stream[index++]];
            for(int i = 0; i < Overrides.Length; i++)
            {
                Overrides[i] = new PropertyOverrides(stream, ref index);
            }
        }

        /// <summary>
        /// Flattens the chunks in reference order, then chunk order, giving each entry its offset
        /// into the combined vertex and triangle arrays; e.g. two chunks with 4 and 6 vertices get
        /// VertStart 0 and 4, and VSize ends at 10.
        /// </summary>
        void GenerateChunks()
        {
            int size = 0;
            int FullCount = 0;
            for (int i = 0; i < References.Length; i++)
            {
                // First pass only counts chunks so the table is allocated once.
                size += References[i].Loaded.Collection.Count;
            }
            Info = new InstanceInfo();
            Info.Chunks = new ChunkReference[size];
            int vsize = 0, tsize = 0;

            Config config;
            ChunkCollection collection;
            ChunkReference Chunk;
            for (int i = 0; i < References.Length; i++)
            {
                config = References[i].Loaded;
                collection = config.Collection;
                for(int j = 0; j < collection.Count; j++)
                {
                    Chunk = Info.Chunks[FullCount] = new ChunkReference();
                    Chunk.Reference = collection[j];
                    Chunk.Instance = References[i];
                    // j is the chunk's index inside its own config, matched against that config's
                    // overrides; FullCount is its flattened index, matched against the
                    // definition's overrides.
                    Chunk.GeneratePropertyLookup(config.DefaultProperties, config.Overrides, j, Overrides, FullCount);
                    // The chunk's resting matrix in the definition: its local position, then the
                    // placement's translation, rotation and scale.
                    Chunk.StartPosition = References[i].TRS * Matrix4x4.TRS(collection[j].LocalPosition, Quaternion.identity, Vector3.one);
                    Chunk.VertStart = vsize;
                    Chunk.TriStart = tsize;
                    vsize += Chunk.Reference.Vertex.Length;
                    tsize += Chunk.Reference.Tris.Length;
                    FullCount++;
                }
            }
            Info.TSize = tsize;
            Info.VSize = vsize;
            // The structure pass needs StartPosition and the property lookups set above, so it
            // runs after the loop.
            GenerateStructure();
        }

        /// <summary>
        /// Boxes closer than this touch: neighbouring fragments share their faces.
        /// </summary>
        const float Touch = 0.01f;

        /// <summary>
        /// Fills the tables Shatter_COR reads: the definition-wide properties (the override with
        /// index 255), the support chunks (those resting on the lowest point, unless a TypeMask
        /// property says otherwise) and each chunk's connections (chunks whose boxes touch).
        /// </summary>
        void GenerateStructure()
        {
            // Collects the properties of every override whose Index is 255 in array order; TryGet
            // returns the first match, so for a repeated id the earliest one counts here.
            OverallProperties = new Chunks.Properties.PropertyArray();
            for (int i = 0; i < Overrides.Length; i++)
            {
                if (Overrides[i].Index != byte.MaxValue)
                    continue;
                for (int j = 0; j < Overrides[i].property.Length; j++)
                    OverallProperties.Add(Overrides[i].property[j]);
            }
            Chunks.Properties.Property_Float value;
            // Both values must be float properties, since TryGet skips other types with these ids;
            // the mask is truncated to int before becoming flags, e.g. 5.0 gives MarkBounds |
            // NoCollision.
            if (OverallProperties.TryGet(Chunks.Properties.Property.ID.PropertyMask, out value))
                PropertyMask = (BuildingType)(int)value.data;
            if (OverallProperties.TryGet(Chunks.Properties.Property.ID.ScorePerChunk, out value))
                ScorePerChunk = (int)value.data;

            // Each chunk's world box at its start position, grown by Touch, is used both to find
            // the ground and to test contacts.
            ChunkReference[] chunks = Info.Chunks;
            Bounds[] placed = new Bounds[chunks.Length];
            float ground = float.MaxValue;
            for (int i = 0; i < chunks.Length; i++)
            {
                Chunks.Chunk.VertexInfo[] v = chunks[i].Reference.Vertex;
                Matrix4x4 m = chunks[i].StartPosition;
                // A chunk with no vertices becomes a zero-size box at its start matrix's origin.
                placed[i] = new Bounds(m.MultiplyPoint3x4(v.Length > 0 ? v[0].Vertex : Vector3.zero), Vector3.zero);
                for (int k = 1; k < v.Length; k++)
                    placed[i].Encapsulate(m.MultiplyPoint3x4(v[k].Vertex));
                // Expand adds Touch to the full size, so each face moves out by 0.005; a gap of
                // 0.008 between two boxes then closes and they intersect.
                placed[i].Expand(Touch);
                ground = Mathf.Min(ground, placed[i].min.y);
            }
            SupportChunks = new List<int>();
            for (int i = 0; i < chunks.Length; i++)
            {
                Chunk.Properties props = chunks[i].props = new Chunk.Properties();
                // A chunk counts as support when its box bottom lies within Touch of the lowest
                // bottom; with the ground at 0, a bottom at 0.006 qualifies and one at 0.02 does
                // not.
                props.TypeMask = placed[i].min.y <= ground + Touch ? 1 : 0;
                // A TypeMask float property replaces the computed mask entirely, so it can set or
                // clear the support bit.
                value = chunks[i].GetProperty(Chunks.Properties.Property.ID.TypeMask) as Chunks.Properties.Property_Float;
                if (value != null)
                    props.TypeMask = (int)value.data;
                if ((props.TypeMask & 1) == 1)
                    SupportChunks.Add(i);
                // Every pair is tested, n squared checks; Intersects is symmetric, so each contact
                // shows up in both chunks' Connections.
                for (int j = 0; j < chunks.Length; j++)
                {
                    if (j != i && placed[i].Intersects(placed[j]))
                        props.Connections.Add(j);
                }
            }
        }

        public Instance Claim(Transform parent, ShatterInstance.NodeInfo[] Info = null)
        {
            // A reused instance keeps its mesh; FromPool only rewrites its vertices.
            if (Pool.Count > 0)
            {
                temp = Pool.Dequeue();
                temp.FromPool(parent, Info);
                return temp;
            }
            else
            {
                // The Instance constructor sizes its mesh from Info, so the table must exist
                // first.
                if (this.Info == null)
                    GenerateChunks();
                return new Instance(this, parent, Info);
            }
        }

        /// <summary>
        /// Reached only through Instance.Return; the instance is not reset until the next Claim
        /// calls FromPool.
        /// </summary>
        void Return(Instance item)
        {
            Pool.Enqueue(item);
        }

        #region Instancing Data

        public class InstanceInfo
        {
            public int VSize;
            public int TSize;
            public ChunkReference[] Chunks;
        }

        public class ChunkReference
        {
            /// <summary>
            /// One entry per property id; later writes replace earlier ones, which sets the
            /// precedence in GeneratePropertyLookup.
            /// </summary>
            Dictionary<Chunks.Properties.Property.ID, Chunks.Properties.Property> lookup = new Dictionary<Chunks.Properties.Property.ID, Chunks.Properties.Property>();
            public Matrix4x4 StartPosition;
            public Chunks.Chunk Reference;
            public int VertStart;
            public int TriStart;
            public ConfigInstance Instance;
            public Chunk.Properties props;

            /// <summary>
            /// Layers properties in rising precedence: config defaults, then the config's overrides
            /// for this chunk, then the definition's overrides for it. For one id the last write
            /// wins, e.g. a default string with id 0 is replaced by a definition override carrying
            /// id 0.
            /// </summary>
            public void GeneratePropertyLookup(Chunks.Properties.PropertyArray Defaults, PropertyOverrides[] Config, int configID, PropertyOverrides[] Def, int ChunkID)
            {
                for (int i = 0; i < Defaults.Length; i++)
                {
                    OverrideProperty(Defaults[i].id, Defaults[i]);
                }

                Chunks.Properties.PropertyArray array;

				int I;
                for (I = 0; I < Config.Length; I++)
                {
                    // Every matching override is applied, not only the first, so several entries
                    // for the same chunk merge in array order.
                    if (Config[I].Index == configID)
                    {
                        array = Config[I].property;
                        for (int j = 0; j < array.Length; j++)
                        {
                            OverrideProperty(array[j].id, array[j]);
                        }
                    }
                }
                // The definition's overrides are matched against ChunkID, the chunk's index in the
                // flattened table.
                for (I = 0; I < Def.Length; I++)
                {
                    if (Def[I].Index == ChunkID)
                    {
                        array = Def[I].property;
                        for (int j = 0; j < array.Length; j++)
                        {
                            OverrideProperty(array[j].id, array[j]);
                        }
                    }
                }
            }

            void OverrideProperty(Chunks.Properties.Property.ID Event, Chunks.Properties.Property p)
            {
                // Adds new ids and replaces existing ones, like a plain indexer assignment.
                if(lookup.ContainsKey(Event))
                {
                    lookup[Event] = p;
                }
                else
                {
                    lookup.Add(Event, p);
                }
            }

            public Chunks.Properties.Property GetProperty(Chunks.Properties.Property.ID Event)
            {
                Chunks.Properties.Property rtn = null;
                // A missing id leaves rtn null.
                lookup.TryGetValue(Event, out rtn);
                return rtn;
            }
        }

        public class ConfigInstance
        {
            Config _Loaded = null;
            public Matrix4x4 TRS;

            /// <summary>
            /// Used to resolve Loaded on demand and written by Serialize; the Config-taking
            /// constructor leaves it unset.
            /// </summary>
            WeakReference ConfigReference;
            /// <summary>
            /// Colour swaps for this placement, applied before the instance palette.
            /// </summary>
            public ColorDictionary Colors = new ColorDictionary();
            /// <summary>
            /// Rot holds Euler angles in degrees, as Quaternion.Euler expects; every constructor
            /// rebuilds TRS from these three.
            /// </summary>
            Vector3 Offset, Scale, Rot;

            public ConfigInstance(Config c, Vector3 p, Vector3 r, Vector3 s)
            {
                this.Loaded = c;
                Offset = p;
                Rot = r;
                Scale = s;
                TRS = Matrix4x4.TRS(Offset, Quaternion.Euler(Rot), Scale);
            }

            public ConfigInstance(WeakReference c, Vector3 p, Vector3 r, Vector3 s)
            {
                ConfigReference = c;
                Offset = p;
                Rot = r;
                Scale = s;
                TRS = Matrix4x4.TRS(Offset, Quaternion.Euler(Rot), Scale);
            }

            public ConfigInstance(byte[] stream, ref int index)
            {
                // Read order is reference, offset, rotation, scale, matching Serialize.
                ConfigReference = new WeakReference(stream, ref index);
                Extentions.Deserialize(stream, ref Offset, ref index);
                Extentions.Deserialize(stream, ref Rot, ref index);
                Extentions.Deserialize(stream, ref Scale, ref index);
                TRS = Matrix4x4.TRS(Offset, Quaternion.Euler(Rot), Scale);
            }

            public Config Loaded
            {
                get
                {
                    // The resolved config is cached, so later reads skip WeakReference.getObject.
                    if(_Loaded == null)
                    {
                        _Loaded = WeakReference.getObject(ConfigReference, Config.Create);
                    }
                    return _Loaded;
                }
                private set
                {
                    this._Loaded = value;
                }
            }

            public int FileSize
            {
                get
                {
                    int size = 0;
                    size += ConfigReference.FileSize;
                    // Three Vector3 values of three 4-byte floats each: 36 bytes.
                    size += sizeof(float) * 3 * 3;
                    return size;
                }
            }

            public void Serialize(byte[] stream, ref int index)
            {
                ConfigReference.Serialize(stream, ref index);
                Offset.Serialize(stream, ref index);
                Rot.Serialize(stream, ref index);
                Scale.Serialize(stream, ref index);
            }
        }

        /// <summary>
        /// The mesh path keeps one Mesh with every chunk in its VertStart slice and moves chunks by
        /// rewriting those slices; the path through the shared Renderer instead keeps a NodeInfo
        /// per chunk.
        /// </summary>
        public class Instance
        {
            public Definition Base;

            public Mesh mesh { get; private set; }
            public Bounds localBounds;
            public Bounds worldBounds;

            Vector3[] Vertex;
            Color32[] Colors;
            Vector2[] Uvs;
            Vector3[] Normals;
            int[] Tris;

            /// <summary>
            /// Set by UpdateChunk and cleared by UpdateMesh, so many chunk moves in one frame cost
            /// one upload.
            /// </summary>
            bool NeedsUpdate;

            Transform parent;

            /// <summary>
            /// Collision radius in world units; rangesqr is its square, compared with sqrMagnitude
            /// to avoid a square root.
            /// </summary>
            const int range = 10;
            const int rangesqr = 100;

            /// <summary>
            /// GenerateMesh allocates the Vertex array that FromPool writes into, so it runs first.
            /// </summary>
            public Instance(Definition Base, Transform parent, ShatterInstance.NodeInfo[] Info = null)
            {
                this.Base = Base;
                GenerateMesh();
                FromPool(parent, Info);
            }

            /// <summary>
            /// Scratch fields shared by UpdateChunk and ResetChunks.
            /// </summary>
            ChunkReference citer;
            Matrix4x4 TRS;
            Chunks.Chunk.VertexInfo[] v;

            /// <summary>
            /// The node's TRS replaces the chunk's start matrix rather than composing with it; only
            /// positions are rewritten, normals keep their start values.
            /// </summary>
            public void UpdateChunk(int ChunkID, ShatterInstance.NodeInfo[] Info)
            {
                TRS = Info[ChunkID].TRS;
                citer = Base.Info.Chunks[ChunkID];
                int index = citer.VertStart;
                
                v = citer.Reference.Vertex;
                for (int j = 0; j < v.Length; j++)
                {
                    Vertex[index] = TRS.MultiplyPoint3x4(v[j].Vertex);
                    index++;
                }

                NeedsUpdate = true;
            }

            public void Detach(int index, ShatterInstance.NodeInfo[] Info)
            {
                Detach(index, Info, true);
            }

            void Detach(int index, ShatterInstance.NodeInfo[] Info, bool CheckConnection)
            {
                
                // Property id 0 is read as the chunk's material name; the default config property
                // "Rubble" uses id 0.
                var Material = (Shatter.Chunks.Properties.Property_String)Base.Info.Chunks[index].GetProperty(0);
                if (Material != null && Player.Local != null)
                {
                    List<ShardOptions> opts = new List<ShardOptions>()
                    {
                        new ShardOptions()
                        {
                            // The node's origin in the instance's local space, carried to world
                            // space through the parent.
                            WorldPosition = parent.transform.
                                TransformPoint(Info[index].TRS.MultiplyPoint3x4(Vector3.zero)),
                            Keyword = Material.data
                        }
                    };
                    Player.Local.Component.messenger.SendEvent(Player.Local.Component, Messenger.Events.SpawnEventParticle.Build(opts), new EasyDictionary());
                }
                // A zero scale on the right collapses the chunk's vertices onto its origin but
                // keeps its translation, so it vanishes from the mesh yet still has a position.
                Info[index].TRS = Info[index].TRS * Matrix4x4.Scale(Vector3.zero);
                Info[index].Attached = false;
                if(CheckConnection)
                    CheckConnections(Info);
                this.UpdateChunk(index, Info);
            }

            /// <summary>
            /// delta points from the node toward the world point, so a hit chunk is pushed toward
            /// the object and upward; delta (1,0,0) gives direction (1,2,0)/√5, times an int speed
            /// from Random.Range(50, 75), i.e. 50 to 74.
            /// </summary>
            public void CheckCollision(Vector3 world, Matrix4x4 ShatterTransformLocalToWorld, ShatterInstance.NodeInfo[] Info, List<int> DetachedIDs)
            {
                
                bool hit = false;
                Vector3 nodePosition, delta;

                // Detached nodes are skipped, so each chunk is knocked off at most once until the
                // nodes are reset.
                for(int i = 0; i < Info.Length; i++)
                {
                    if (!Info[i].Attached)
                        continue;
                    nodePosition = ShatterTransformLocalToWorld.MultiplyPoint3x4(Info[i].TRS.GetColumn(3));
                    delta = world - nodePosition;

                    if(delta.sqrMagnitude < rangesqr)
                    {
                        hit = true;
                        Info[i].Velocity = (delta.normalized + Vector3.up * 2).normalized * UnityEngine.Random.Range(50, 75);
                        Info[i].RotationVelocity = UnityEngine.Random.insideUnitSphere;
                        this.Detach(i, Info, false);
                    }
                }

                // Connections are checked once after all hits, not once per detached chunk.
                if(hit)
                {
                    CheckConnections(Info);
                }
            }

            public void UpdateMesh()
            {
                // Only vertices are uploaded; colors, normals, uvs and triangles stay as
                // GenerateMesh set them.
                if(NeedsUpdate)
                {
                    NeedsUpdate = false;
                    mesh.vertices = Vertex;
                }
            }

            /// <summary>
            /// One node per flattened chunk, at its start matrix, attached and enabled by
            /// NodeInfo's defaults.
            /// </summary>
            public ShatterInstance.NodeInfo[] CreateNodes()
            {
                ShatterInstance.NodeInfo[] nodes = new ShatterInstance.NodeInfo[Base.Info.Chunks.Length];
                for (int i = 0; i < nodes.Length; i++)
                {
                    nodes[i] = new ShatterInstance.NodeInfo()
                    {
                        TRS = Base.Info.Chunks[i].StartPosition
                    };
                }

                return nodes;
            }

            /// <summary>
            /// Reclaims an instance from the Pool, and resets it.
            /// </summary>
            /// <param name="parent">The game-object Parent for this definition object.</param>
            /// <param name="Info">The NodeInfo information for how each ShardInstance node appears (if this is null, the brandnew instance will be used)</param>
            public void FromPool(Transform parent, ShatterInstance.NodeInfo[] Info = null)
            {
                this.parent = parent;
                if (Info != null)
                {
                    for (int i = 0; i < Info.Length; i++)
                    {
                        UpdateChunk(i, Info);
                    }
                }
                else
                {
                    ResetChunks();
                }
                // Bounds takes a size, so extents * 4 makes a box twice as wide as the definition;
                // extents (1,1,1) give size 4, i.e. extents 2.
                localBounds = new Bounds(Base.bounds.center, Base.bounds.extents * 4f);
                worldBounds = new Bounds(parent.TransformPoint(Base.bounds.center), parent.TransformVector(Base.bounds.extents * 4f));
                // Uploads directly, since ResetChunks does not set NeedsUpdate.
                mesh.vertices = Vertex;
                mesh.RecalculateBounds();
            }

            public void Return()
            {
                Base.Return(this);
            }

            #region Shared Renderer

            /// <summary>
            /// Where the instance stands; each node starts at World times its chunk's start matrix.
            /// </summary>
            public Matrix4x4 World;
            public NodeInfo[] Nodes;
            /// <summary>
            /// The palette every chunk is recoloured with after its config's own colours.
            /// </summary>
            public ColorDictionary CreatedWithColors;
            /// <summary>
            /// The renderer a node is drawn with when it is first shown; null means Renderer.Static.
            /// </summary>
            public Renderer DefaultRenderer;
            bool _enabled;

            /// <summary>
            /// An instance drawn through the shared Renderer meshes instead of a mesh of its own. It
            /// starts hidden; enabled shows it.
            /// </summary>
            public Instance(Matrix4x4 World, Definition Base)
            {
                // This constructor builds no Mesh, so mesh stays null and drawing goes through
                // Nodes.
                this.Base = Base;
                this.World = World;
                localBounds = Base.bounds;
                CreatedWithColors = ColorDictionary.defaultValues;
                // _enabled is still false, so nothing is drawn until enabled is set.
                RegenerateNodes();
            }

            /// <summary>
            /// Shows or hides the chunks still standing; chunks that were detached stay hidden.
            /// </summary>
            public bool enabled
            {
                get { return _enabled; }
                set
                {
                    _enabled = value;
                    for (int i = 0; i < Nodes.Length; i++)
                    {
                        NodeInfo node = Nodes[i];
                        // A node's renderer is picked once, when it is first shown; a later change
                        // to DefaultRenderer does not move nodes that already have one.
                        if (value && node.renderer == null)
                            node.renderer = DefaultRenderer ?? Renderer.Static;
                        // Off and Free nodes give up their mesh piece even while the instance is
                        // enabled.
                        node.enabled = value && (node.mExistance == NodeInfo.Existance.Attached || node.mExistance == NodeInfo.Existance.Environment);
                        // Runs for every node; UpdateColors does nothing on a node without a mesh
                        // piece.
                        node.UpdateColors(CreatedWithColors, Base.ChunkReferences[i].Instance.Colors);
                    }
                }
            }

            /// <summary>
            /// Puts every chunk back at its start, attached; the old nodes give up their mesh pieces.
            /// </summary>
            public void RegenerateNodes()
            {
                if (Nodes != null)
                {
                    // Disabling hands each old node's mesh piece back before the array is
                    // replaced.
                    for (int i = 0; i < Nodes.Length; i++)
                        Nodes[i].enabled = false;
                }
                ChunkReference[] chunks = Base.ChunkReferences;
                Nodes = new NodeInfo[chunks.Length];
                for (int i = 0; i < Nodes.Length; i++)
                {
                    // New nodes get no renderer here; the enabled setter fills it in when it shows
                    // them.
                    Nodes[i] = new NodeInfo()
                    {
                        World = World * chunks[i].StartPosition,
                        chunk = chunks[i].Reference,
                        mExistance = NodeInfo.Existance.Attached,
                    };
                }
                // Reapplies the current visibility to the fresh nodes.
                enabled = _enabled;
            }

            /// <summary>
            /// Counts only Attached nodes; Environment nodes, though visible, are left out.
            /// </summary>
            public int CountAttached()
            {
                int count = 0;
                for (int i = 0; i < Nodes.Length; i++)
                {
                    if (Nodes[i].mExistance == NodeInfo.Existance.Attached)
                        count++;
                }
                return count;
            }

            /// <summary>
            /// The mean position of the attached chunks, or the instance origin when none is left.
            /// </summary>
            public Vector3 AverageCenter()
            {
                Vector3 sum = Vector3.zero;
                int count = 0;
                for (int i = 0; i < Nodes.Length; i++)
                {
                    if (Nodes[i].mExistance == NodeInfo.Existance.Attached)
                    {
                        // A node's position is the translation of its World matrix.
                        sum += Nodes[i].World.MultiplyPoint3x4(Vector3.zero);
                        count++;
                    }
                }
                return count == 0 ? World.MultiplyPoint3x4(Vector3.zero) : sum / count;
            }

            #endregion Shared Renderer
            #region Internal Functions

            void CheckConnections(ShatterInstance.NodeInfo[] Info)
            {
                
            }

            /// <summary>
            /// Same placement as GenerateMesh, writing into the existing Vertex array.
            /// </summary>
            void ResetChunks()
            {
                for(int i = 0;  i < Base.Info.Chunks.Length; i++)
                {
                    citer = Base.Info.Chunks[i];
                    v = citer.Reference.Vertex;
                    int index = citer.VertStart;
                    for (int j = 0; j < v.Length; j++)
                    {
                        Vertex[index] = citer.StartPosition.MultiplyPoint3x4(v[j].Vertex);
                        index++;
                    }
                }
            }

            /// <summary>
            /// Arrays are sized by Info.VSize and TSize, and each chunk is copied into its own
            /// slice, so one mesh draws the whole definition.
            /// </summary>
            void GenerateMesh()
            {
                int vsize = Base.Info.VSize;
                int tsize = Base.Info.TSize;

                mesh = new Mesh();

                Vertex = new Vector3[vsize];
                Uvs = new Vector2[vsize];
                Normals = new Vector3[vsize];
                Colors = new Color32[vsize];
                Tris = new int[tsize];
                
                int iter;
                ChunkReference item;
                Chunks.Chunk.VertexInfo v;
                Chunks.Chunk c;
                iter = 0;
                for(int i = 0; i < Base.Info.Chunks.Length; i++)
                {
                    item = Base.Info.Chunks[i];
                    c = item.Reference;
                    iter = item.VertStart;
                    for(int j = 0; j < c.Vertex.Length; j++)
                    {
                        v = c.Vertex[j];
                        Vertex[iter] = item.StartPosition.MultiplyPoint3x4(v.Vertex);
                        Uvs[iter] = v.Uv;
                        Colors[iter] = v.Color;
                        Normals[iter] = v.Normal;
                        iter++;
                    }
                    iter = item.TriStart;
                    for(int j = 0; j < c.Tris.Length; j++)
                    {
                        // Chunk triangles index the chunk's own vertices, so they are shifted by
                        // VertStart; at VertStart 4, triangle (0,1,2) becomes (4,5,6).
                        Tris[iter] = item.VertStart + c.Tris[j];
                        iter++;
                    }
                }

                mesh.vertices = Vertex;
                mesh.colors32 = Colors;
                mesh.normals = Normals;
                mesh.uv = Uvs;
                mesh.triangles = Tris;
                mesh.RecalculateBounds();
            }

            #endregion Internal Functions
        }

        /// <summary>
        /// Per-chunk structure used by Shatter_COR; built by GenerateStructure.
        /// </summary>
        public static class Chunk
        {
            /// <summary>
            /// Stored on each ChunkReference as props by GenerateStructure.
            /// </summary>
            public class Properties
            {
                /// <summary>
                /// Bit 1: a support chunk. Bit 2: encased, so it drops once half its connections
                /// are gone.
                /// </summary>
                public int TypeMask;
                /// <summary>
                /// Flattened indices of the chunks whose grown boxes touch this one.
                /// </summary>
                public List<int> Connections = new List<int>();
            }
        }

        /// <summary>
        /// One chunk of an Instance drawn through the shared Renderer: its world matrix, its state
        /// and, while enabled, the piece of a Renderer mesh that draws it.
        /// </summary>
        public class NodeInfo
        {
            public enum Existance
            {
                Attached,
                Off,
                Environment,
                Free,
            }

            public Existance mExistance;
            public bool HasSupport;
            public Matrix4x4 World;
            public Chunks.Chunk chunk;
            public Collision.Args LastCollision;
            public Vector3 Velocity, RotationVelocity;
            public float gravity, PhysicsWait, LifeTime;
            public Renderer renderer;
            Renderer.MeshChunk mesh;

            /// <summary>
            /// Enabling takes a piece of renderer's mesh at World; disabling gives it back.
            /// </summary>
            public bool enabled
            {
                get { return mesh != null; }
                set
                {
                    // The renderer must be set before enabling; a node that already holds a piece
                    // keeps it, so setting true twice claims only once.
                    if (value && mesh == null)
                    {
                        renderer.SubChunk(chunk, World, out mesh);
                    }
                    else if (!value && mesh != null)
                    {
                        // Dropping the reference after Dispose makes enabled read false again.
                        mesh.Dispose();
                        mesh = null;
                    }
                }
            }

            /// <summary>
            /// Does nothing while hidden; call after changing World to move the drawn piece.
            /// </summary>
            public void UpdateVerts()
            {
                if (mesh != null)
                    mesh.UpdateVerts(World);
            }

            public void UpdateColors(ColorDictionary Def, ColorDictionary Ref)
            {
                if (mesh != null)
                    mesh.UpdateColors(Def, Ref);
            }
        }
        #endregion Instancing Data

        #region UniquePool

        /// <summary>
        /// Factory passed to WeakReference.getObject, as in ShatterInstance.Activate.
        /// </summary>
        public static Definition Create()
        {
            return new Definition();
        }

        #endregion UniquePool
    }
}
