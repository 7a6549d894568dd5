/*
 * Packs the geometry of many chunks into a few large shared Meshes. Each Renderer holds a list of
 * MeshInstance batches. SubChunk places a chunk in the first batch whose LinkedArray free lists
 * can hold its vertex and triangle ranges, and creates a new batch with its own hidden GameObject
 * when none can. The returned MeshChunk is the handle callers use to move, recolour and release
 * their ranges. Those calls only write the shared CPU arrays and set dirty flags, and the Pump
 * uploads dirty arrays to the meshes in LateUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Shatter
{
    /// <summary>
    /// Shatter's internal Renderer where we produce our meshes to draw our chunks.
    /// Static = before use they call through out the generation calls.
    /// Dynamic= After use, after our build process has concluded, as streaming in or away.
    ///
    /// Particle = Used in caplturing Particle information, so we can visually see what a particle is up to in the editor as it builds, before being conjoined with the rest of the system
    /// </summary>
    public class Renderer
    {
        public static Renderer Dynamic;
        public static Renderer Static;
        public static Renderer Particle;
        /// <summary>
        /// Holds one shared Mesh and the full-length CPU arrays behind it, with vertex and triangle
        /// ranges handed to chunks through two LinkedArray free lists.
        /// </summary>
        internal class MeshInstance
        {
            public const int vertSize  = 10000;
            /// <summary>
            /// 10000 * 18 / 10 = 18000 triangle indices, which is 6000 triangles for a
            /// default-sized batch.
            /// </summary>
            public const int TriSize = vertSize * 18 / 10;

            Mesh m;
            public Mesh mesh { get { return m; } }
            LinkedArray AR_Verts;
            LinkedArray AR_Tris;

            Vector3[] Verts;
            Color32[] Colors;
            int[] Triangles;
            Vector3[] Normal;

            /// <summary>
            /// Dirty flags let Update upload only the arrays changed since the last frame; normals
            /// are uploaded along with the triangles under MeshDirty.
            /// </summary>
            bool VertDirty;
            bool MeshDirty;
            bool ColorsDirty;

            public List<MeshChunk> AllChunks = new List<MeshChunk>();

            /// <summary>
            /// Zero-scale matrix: passing it to UpdateVerts collapses every vertex of a released
            /// range onto the origin.
            /// </summary>
            static Matrix4x4 Nothing = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.zero);

            public MeshInstance(int NeededV, int NeededT)
            {
                // A chunk larger than the defaults gets a batch sized to fit it; for example,
                // 12000 needed vertices gives 12000-long vertex arrays.
                int vs = Mathf.Max(NeededV, MeshInstance.vertSize);
                int ts = Mathf.Max(NeededT, MeshInstance.TriSize);

                // Rounds up so whole triangles fit; a length already divisible by 3 still gains 3,
                // e.g. 18000 becomes 18003 and 17999 becomes 18003.
                ts += 3 - (ts % 3);

                m = new Mesh();

                Verts = new Vector3[vs];
                Normal = new Vector3[vs]; // Not always in use, so we wont waste cpu recalculating normals on every change
                Colors = new Color32[vs];
                Triangles = new int[ts];

                AR_Verts = new LinkedArray(vs);
                AR_Tris = new LinkedArray(ts);

                // Makes the first Update assign the full-length arrays to the Mesh even before any
                // chunk is placed.
                VertDirty = MeshDirty = true;
            }

            public void Update()
            {
                if (VertDirty)
                {
                    VertDirty = false;
                    m.vertices = Verts;
                    m.RecalculateBounds();
                }

                if (ColorsDirty)
                {
                    ColorsDirty = false;

                    m.colors32 = Colors;
                }

                if (MeshDirty)
                {
                    MeshDirty = false;

                    m.normals = Normal;
                    m.triangles = Triangles;
                }
            }

            /// <summary>
            /// Returns null when either range does not fit in this batch, so Renderer.SubChunk can
            /// go on to the next batch.
            /// </summary>
            public MeshChunk GetChunk(Chunks.Chunk c, Matrix4x4 chunkTRS)
            {
                MeshChunk meshChunk = new MeshChunk(this) { Chunk = c, LastUpdate = chunkTRS };

                if (!SubChunk(meshChunk)) return null;

                AllChunks.Add(meshChunk);

                return meshChunk;
            }

            bool SubChunk(MeshChunk meshChunk)
            {
                Chunks.Chunk chunk = meshChunk.Chunk;

                ArrayChunk verts = AR_Verts.GetChunk(chunk.Vertex.Length);
                if (verts == null) return false;
                
                ArrayChunk tri = AR_Tris.GetChunk(chunk.Tris.Length);
                if (tri == null)
                {
                    // Our tris won't fit, so release the vertex chunk back into the array
                    verts.Recycle();

                    return false; 
                }


                // Normals are copied only here; later moves through UpdateVerts rewrite positions
                // only.
                int n = verts.Start;

                for (int i = 0; i < chunk.Vertex.Length; i++, n++)
                {
                    Normal[n] = chunk.Vertex[i].Normal;
                }

                int t = tri.Size;

                // The element type of Tris is judged by its first element. Each local index is
                // offset by the vertex range start, so local index 5 in a range starting at 300
                // becomes 305.
                if (chunk.Tris[0] is byte)
                {
                    for (int i = 0; i < t; i++)
                    {
                        Triangles[tri.Start + i] = verts.Start + (byte)chunk.Tris[i];
                    }

                }
                else if (chunk.Tris[0] is ushort)
                {
                    for (int i = 0; i < t; i++)
                    {
                        Triangles[tri.Start + i] = verts.Start + (ushort)chunk.Tris[i];
                    }
                }

                meshChunk.Verticies = verts;
                meshChunk.Triangles = tri;

                // Places the vertices with LastUpdate, which is the claim-time matrix on first
                // placement and the last used matrix during Defragment.
                meshChunk.UpdateVerts(meshChunk.LastUpdate);

                ColorsDirty = VertDirty = MeshDirty = true;

                return true;
            }

            public void ReleaseChunk(MeshChunk meshChunk, bool removeFromAll = true)
            {
                // Collapsing the vertices and zeroing the indices turns the freed range into
                // degenerate triangles at the origin, so nothing from it is drawn before the range
                // is reused.
                UpdateVerts(meshChunk, Nothing);

                meshChunk.Verticies.Recycle();

                for (int i = meshChunk.Triangles.Start; i <= meshChunk.Triangles.End; i++)
                {
                    Triangles[i] = 0;
                }

                meshChunk.Triangles.Recycle();

                // Defragment passes false because it is iterating AllChunks and places each chunk
                // again itself.
                if (removeFromAll) AllChunks.Remove(meshChunk);

                MeshDirty = true;
            }

            /// <summary>
            /// Releases every chunk, then claims ranges again in AllChunks order from the free
            /// space merged by those releases. Vertex colours are carried from each chunk's old
            /// range to its new one.
            /// </summary>
            public void Defragment()
            {
                ArrayChunk c;

                ArrayChunk[] newChunk = new ArrayChunk[AllChunks.Count];
                int i = 0;

                foreach (MeshChunk ai in AllChunks)
                {
                    // Only the old vertex bounds are kept here; the null container keeps this copy
                    // out of any free list.
                    newChunk[i] = new ArrayChunk(ai.Verticies.Start, ai.Verticies.End, null);
                    i++;

                    ReleaseChunk(ai, false);
                }

                i = 0;
                // Colours are read from a copy, so a new range laid over another piece's old one
                // cannot overwrite colours not yet copied.
                Color32[] oldColors = (Color32[])Colors.Clone();
                foreach (MeshChunk ai in AllChunks)
                {
                    c = newChunk[i];
                    i++;

                    SubChunk(ai);

                    // Example: an old range 300..399 moved to 0..99 copies oldColors[300] into
                    // Colors[0], and so on for all 100 vertices.
                    for (int v = c.Start, n = ai.Verticies.Start; v <= c.End; v++, n++)
                    {
                        Colors[n] = oldColors[v];
                    }
                }
            }

            /// <summary>
            /// Vertex i of the chunk goes to slot Start + i, transformed from chunk space by
            /// chunkTRS.
            /// </summary>
            public void UpdateVerts(MeshChunk info, Matrix4x4 chunkTRS)
            {
                ArrayChunk v = info.Verticies;

                for (int i = 0, n = v.Start; i < v.Size; i++, n++)
                {
                    Verts[n] = chunkTRS.MultiplyPoint3x4(info.Chunk.Vertex[i].Vertex);
                }

                VertDirty = true;
            }

            Chunks.Chunk.ColorInfo currentInfo;
            Color32 f;
            public void UpdateColors(MeshChunk info, ColorDictionary Def, ColorDictionary Ref)
            {
                for (int i = 0; i < info.Chunk.Colors.Length; i++)
                {
                    currentInfo = info.Chunk.Colors[i];

                    f = currentInfo.color;

                    // Ref is applied before Def, so a colour remapped by Ref can be remapped again
                    // by Def; a colour found in neither is used as stored.
                    if (Ref.Contains(f)) f = Ref[f];

                    if (Def.Contains(f)) f = Def[f];

                    int start = info.Verticies.Start;

                    for (int v = 0; v < currentInfo.Verts.Length; v++)
                    {
                        // Verts holds indices local to the chunk, which are offset here by the
                        // range start.
                        Colors[start + currentInfo.Verts[v]] = f;
                    }
                }

                ColorsDirty = true;
            }

            public void UpdateColors(MeshChunk info, Color32 Override)
            {
                // Fills the whole vertex range, including any vertex that no ColorInfo entry
                // covers.
                for (int i = info.Verticies.Start; i <= info.Verticies.End; i++)
                {
                    Colors[i] = Override;
                }
                ColorsDirty = true;
            }
        }

        /// <summary>
        /// Handle kept for one placed chunk; its calls forward to the owning batch, so callers
        /// never index the shared arrays themselves.
        /// </summary>
        public class MeshChunk
        {
            public ArrayChunk Verticies;
            public ArrayChunk Triangles;
            public Chunks.Chunk Chunk;
            public Matrix4x4 LastUpdate;
            MeshInstance Owner;
            internal MeshChunk(MeshInstance Owner)
            {
                this.Owner = Owner;
            }

            public void UpdateVerts(Matrix4x4 ChunkToWorld)
            {
                // Stored so that Defragment can rebuild the chunk's vertices where they were last
                // placed.
                LastUpdate = ChunkToWorld;
                Owner.UpdateVerts(this, ChunkToWorld);
            }

            public void UpdateColors(ColorDictionary Def, ColorDictionary Ref)
            {
                Owner.UpdateColors(this, Def, Ref);
            }

            public void UpdateColors(Color32 overrided)
            {
                Owner.UpdateColors(this, overrided);
            }

            /// <summary>
            /// The handle's ranges go back to the free lists and may then be given to another
            /// chunk.
            /// </summary>
            public void Dispose()
            {
                Owner.ReleaseChunk(this);
            }
        }

        /// <summary>
        /// Free-list allocator over indices 0..size-1. Empty holds the free blocks, and all blocks
        /// are linked in array order through Previous and Next.
        /// </summary>
        public class LinkedArray
        {
            public bool debug;
            int totalSize;

            public List<ArrayChunk> Empty = new List<ArrayChunk>();
            public LinkedArray(int size)
            {
                totalSize = size;
                Empty.Add(new ArrayChunk(0, size - 1, this));
            }

            /// <summary>
            /// An exact-size block is taken at once; otherwise the largest bigger block wins.
            /// Example: with free blocks of 50, 400 and 120 and a request for 100, the 400 block is
            /// picked. Returns null when no block is large enough.
            /// </summary>
            public ArrayChunk GetChunk(int size)
            {
                int c = -1;
                for (int i = 0; i < Empty.Count; i++)
                {
                    if (Empty[i].Size == size)
                    {
                        // set the best to this and leave it
                        c = i;
                        break;
                    }
                    else if (Empty[i].Size > size)
                    {
                        if (c == -1) c = i;
                        else if (Empty[c].Size < Empty[i].Size) c = i;
                    }
                }

                if (c != -1)
                {
                    return Empty[c].Split(size);
                }

                return null;
            }
        }

        /// <summary>
        /// Inclusive range Start..End, so Start 0 and End 9 give a Size of 10.
        /// </summary>
        public class ArrayChunk
        {
            public int Start;
            public int End;
            public int Size { get { return End - Start + 1; } }

            public ArrayChunk Previous;
            public ArrayChunk Next;

            LinkedArray container;

            public bool isEmpty = true;

            public ArrayChunk(int s, int e, LinkedArray parent)
            {
                Start = s;
                End = e;
                container = parent;
            }

            /// <summary>
            /// Cuts size slots from the front of this free block and returns them as a new used
            /// block linked just before it. Example: splitting [300,999] by 100 gives [300,399] and
            /// leaves [400,999].
            /// </summary>
            public ArrayChunk Split(int size)
            {
                ArrayChunk Split = new ArrayChunk(Start, Start + size - 1, container);

                Start += size;

                if (Previous != null) Previous.Next = Split;
                Split.Previous = Previous;

                Split.Next = this;
                Previous = Split;

                Split.isEmpty = false;

                return Split;
            }

            /// <summary>
            /// Frees this block by merging it into an empty neighbour where possible. Example:
            /// empty [0,99], this [100,199] and empty [200,299] become one empty [0,299], and the
            /// later block leaves Empty. With no empty neighbour, the block itself joins Empty.
            /// </summary>
            public void Recycle()
            {
                if (Previous != null && Previous.isEmpty && Next != null && Next.isEmpty)
                {
                    Previous.End += Size + Next.Size;

                    if (Next.Next != null)
                    {
                        Previous.Next = Next.Next;
                        Next.Next.Previous = Previous;
                    }

                    container.Empty.Remove(Next);
                }
                else if (Previous != null && Previous.isEmpty)
                {
                    Previous.End += Size;
                    if (Next != null) Next.Previous = Previous;
                    Previous.Next = Next;
                }
                else if (Next != null && Next.isEmpty)
                {
                    Next.Start -= Size;
                    if (Previous != null) Previous.Next = Next;
                    Next.Previous = Previous;
                }
                else
                {
                    isEmpty = true;
                    container.Empty.Add(this);
                }
            }

            public override string ToString()
            {
                return string.Format("Array Chunk [{0},{1},{2}]", Start, End, isEmpty ? "E" : "F");
            }
        }
        

        /// <summary>
        /// -1 means the number of batches is unlimited.
        /// </summary>
        public int MaxBatches = -1;

        readonly string Name;

        public int BatchCount { get { return Batches.Count; } }

        List<MeshInstance> Batches = new List<MeshInstance>();
        
        public Renderer(string Name)
        {
            this.Name = Name;
        }

        /// <summary>
        /// Chunk, we use the chunk as we could have some alternate forms perform visual checks before drawn, as required... So we can optimize our chunk generation algorithyms to be as fast as possible
        /// ChunkMatrix, we use this rather than the positional arguments... as we need to draw our chunks, as we belong to this chunk, and the matrix defines the natural bounders of this chunk within reality (not chunk space)
        /// </summary>
        public void SubChunk(Chunks.Chunk chunk, Matrix4x4 pos, out MeshChunk meshChunk)
        {
            meshChunk = null;

            // The loop stops at the first batch that accepts both the vertex range and the
            // triangle range.
            for(int i = 0; i < Batches.Count && meshChunk == null; i++)
            {
                meshChunk = Batches[i].GetChunk(chunk, pos);
            }

            if (meshChunk == null)
            {
                // Example: Particle has MaxBatches 1, so once its only batch is full meshChunk
                // stays null and the chunk is not placed.
                if (BatchCount< MaxBatches || MaxBatches == -1)
                {
                    // The new batch is sized from the chunk's own counts, so a chunk larger than
                    // the defaults still fits.
                    MeshInstance ins = CreateMesh(chunk.Vertex.Length, chunk.Tris.Length);
                    meshChunk = ins.GetChunk(chunk, pos);
                }
            }
        }

        MeshInstance CreateMesh(int Neededv, int NeededT)
        {
            MeshInstance temp = new MeshInstance(Neededv, NeededT);
            GameObject instance = new GameObject("Batch");
            if (Application.isPlaying)
                GameObject.DontDestroyOnLoad(instance);
            // HideAndDontSave keeps the batch object out of the hierarchy and out of saved scenes.
            instance.hideFlags = HideFlags.HideAndDontSave;

            MeshFilter f = instance.AddComponent<MeshFilter>();
            f.sharedMesh = temp.mesh;

            MeshRenderer rend = instance.AddComponent<MeshRenderer>();
            rend.sharedMaterial = ColorSwatches;

            Batches.Add(temp);

            return temp;
        }

        private static Material _colorswatches;
        public static Material ColorSwatches
        {
            get
            {
                // Unity's object bool test also reloads the material if the cached one has been
                // destroyed.
                if (!_colorswatches) _colorswatches = Resources.Load<Material>("GameAssets/Materials/ColorSwatches");
                return _colorswatches;
            }
        }

        [ExecuteInEditMode]
        public class Pump : MonoBehaviour
        {
            /// <summary>
            /// LateUpdate runs after every Update, so geometry written during the frame is uploaded
            /// before rendering.
            /// </summary>
            private void LateUpdate()
            {
                OnUpdate();
            }

            private void OnUpdate()
            {
                for (int i = 0; i < Renderer.Static.Batches.Count; i++)
                {
                    // Unity's null check on the Mesh skips any batch whose mesh has been
                    // destroyed.
                    if (Renderer.Static.Batches[i].mesh)
                        Renderer.Static.Batches[i].Update();
                }

                for (int i = 0; i < Renderer.Dynamic.Batches.Count; i++)
                {
                    if (Renderer.Dynamic.Batches[i].mesh)
                        Renderer.Dynamic.Batches[i].Update();
                }

                for (int i = 0; i < Renderer.Particle.Batches.Count; i++)
                {
                    if (Renderer.Particle.Batches[i].mesh)
                        Renderer.Particle.Batches[i].Update();
                }
            }
        }

        static Renderer.Pump _Pump;

        /// <summary>
        /// Builds the three shared renderers and one pump object, whose LateUpdate drives the
        /// uploads for all three.
        /// </summary>
        static Renderer()
        {
            Renderer.Dynamic = new Renderer("Dynamic");
            Renderer.Static = new Renderer("Static");

            Renderer.Particle = new Renderer("Particle") { MaxBatches = 1 };

            GameObject pump = new GameObject("Render Pump");
            pump.hideFlags = HideFlags.DontSave;
            Renderer._Pump = pump.AddComponent<Renderer.Pump>();

            if (Application.isPlaying) 
                GameObject.DontDestroyOnLoad(Renderer._Pump);
        }
    }
}
