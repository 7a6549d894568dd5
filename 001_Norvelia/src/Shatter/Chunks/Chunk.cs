using UnityEngine;
using System.Linq;

namespace Shatter.Chunks
{
    /// <summary>
    /// Chunks are deconstructed Meshes.
    /// Each pixel of a map is a node. Therefore 300 x 300 meshes = 90000 array values.
    /// We alleviate this issue by starting a mesh deconstructor (Which itself is very performance intensive)
    /// to split the mesh in multiple parts.
    ///
    /// A Chunk stores a part of a deconstructed mesh so it can be written to
    /// and read back from a file.
    /// </summary>
    public class Chunk
    {
        /// <summary>
        /// The local position, good for setting off an initial location
        /// of the chunk.
        /// </summary>
        public Vector3 LocalPosition;

        /// <summary>
        /// The vertex data associated with the chunk.
        /// </summary>
        public VertexInfo[] Vertex;

        /// <summary>
        /// These are the triangles that this chunk uses.
        /// Each byte is a vertex index, and 3 make a triangle,
        /// this means your triangle count MUST BE MODDABLE BY 3
        /// </summary>
        public byte[] Tris;

        /// <summary>
        /// The vertices grouped by colour, so a renderer can recolour a whole group at once.
        /// Built from the vertex colours on first use.
        /// </summary>
        public ColorInfo[] Colors
        {
            get
            {
                if (colors == null)
                    colors = Enumerable.Range(0, Vertex.Length)
                        .GroupBy(i => ColorDictionary.GetHash(Vertex[i].Color))
                        .Select(g => new ColorInfo() { color = Vertex[g.First()].Color, Verts = g.Select(i => (byte)i).ToArray() })
                        .ToArray();
                return colors;
            }
        }
        ColorInfo[] colors;

        /// <summary>
        /// The box around the vertices, in the chunk's own space. CalcCenter clears it.
        /// </summary>
        public Bounds Bounds
        {
            get
            {
                if (bounds == null)
                {
                    Bounds b = new Bounds(Vertex.Length > 0 ? Vertex[0].Vertex : Vector3.zero, Vector3.zero);
                    for (int i = 1; i < Vertex.Length; i++)
                        b.Encapsulate(Vertex[i].Vertex);
                    bounds = b;
                }
                return bounds.Value;
            }
        }
        Bounds? bounds;

        /// <summary>
        /// Create a chunk from a data block. Gets set to values for you.
        /// </summary>
        public Chunk(Vector3[] Verts , Vector2[] Uv , Color32[] Colors, Vector3[] Normal,  byte[] tri)
        {
            Vertex = new VertexInfo[Verts.Length];
            for (int i = 0; i < Vertex.Length; i++)
                Vertex[i] = new VertexInfo() { Vertex = Verts[i], Color = Colors[i], Uv = Uv[i], Normal = Normal[i] };
            Tris = tri;
        }

        /// <summary>
        /// Loads a chunk from a stream.
        /// Index is the start point in the stream to start reading at.
        /// This function expectes a valid chunk to be present.
        /// Use the ChunkCollection to pick off a chunk at a time.
        /// </summary>
        public Chunk(byte[] stream, ref int index)
        {
            // Reading follows the same order Serialize writes: position, vertex count byte,
            // triangle count ushort, vertices, triangle bytes.
            Extentions.Deserialize(stream, ref LocalPosition, ref index);

            // The vertex count is one byte, so a chunk holds at most 255 vertices.
            var i = stream[index++];
            int a = 0;
            Vertex = new VertexInfo[i];
            int Triangles = Converter.ToUInt16(stream, ref index);

            Tris = new byte[Triangles];

            for (a = 0; a < i; a++)
                Vertex[a] = new VertexInfo(stream, ref index);

            // Each triangle index is one byte, so it can only address vertices 0 to 255.
            for (a = 0; a < Triangles; a++) 
                Tris[a] = stream[index++];
        }

        /// <summary>
        /// Tells you how large this structure is
        /// when loaded and stored.
        /// </summary>
        public int FileSize
        {
            get
            {
                // This throws here so that the byte and ushort casts in Serialize never truncate
                // silently.
                if (Vertex.Length > byte.MaxValue)
                    throw new System.Exception("Chunk has too many verts");

                if (Tris.Length > ushort.MaxValue)
                    throw new System.Exception("Chunk has too many triangles");

                int v = 0;

                // 12 bytes for LocalPosition, as three floats.
                v += 4 * 3;

                // 3 bytes for the counts: a byte for vertices and a ushort for triangles.
                v += 3;
                v += VertexInfo.FileSize * Vertex.Length;
                v += Tris.Length;

                return v;
            }
        }

        /// <summary>
        /// Calculates the local position of the chunk
        /// and verts so they doesn't have massive numbers
        /// </summary>
        public void CalcCenter(Vector3 StartOffset, Vector3 VertexOffset)
        {
            // VertexOffset is subtracted from every vertex. Calling this twice shifts the vertices
            // twice.
            LocalPosition = StartOffset;
            bounds = null;
            for (int i = 0; i < Vertex.Length; i++)
                Vertex[i].Vertex -= VertexOffset;
        }

        /// <summary>
        /// Writes the chunk to a stream.
        /// Index is the index in the strem to begin writing at.
        /// </summary>
        public void Serialize(byte[] stream, ref int index)
        {
            // These casts truncate above 255 vertices or 65535 indices. Call FileSize first so
            // those cases throw.
            var Verticies_Length = (byte)Vertex.Length;
            var tLength = (ushort)Tris.Length;

            Extentions.Serialize(LocalPosition, stream, ref index);

            Converter.Include(stream, Verticies_Length, ref index);
            Converter.Include(stream, tLength, ref index);

            // Each vertex writes vertex, color, uv, normal, in the order Deserialize reads them.
            for (int i = 0; i < Verticies_Length; i++)
                Vertex[i].Serialize(stream, ref index);

            for (int i = 0; i < tLength; i++)
                Converter.Include(stream, Tris[i], ref index);
        }

        /// <summary>
        /// One colour of the chunk and the chunk-local indices of the vertices painted with it.
        /// </summary>
        public class ColorInfo
        {
            public Color32 color;
            public byte[] Verts;
        }

        /// <summary>
        /// Individual node data.
        /// </summary>
        public class VertexInfo
        {
            public Vector3 Vertex;
            public Vector3 Normal;
            public Color32 Color;
            public Vector2 Uv;

            public VertexInfo() { }
            public VertexInfo(byte[] stream, ref int index)
            {
                Deserialize(stream, ref index);
            }

            /// <summary>
            /// 36 bytes per vertex: 12 + 4 + 8 + 12.
            /// </summary>
            public static int FileSize
            {
                get
                {
                    int a = 0;

                    a += 4 * 3;  // Vertex

                    a += 4;         // Color

                    a += 4 * 2;     // Texture

                    a += 4 * 3;     // Normal

                    return a;
                }
            }

            public void Serialize(byte[] stream, ref int index)
            {
                Extentions.Serialize(Vertex, stream, ref index);
                Extentions.Serialize(Color, stream, ref index);
                Extentions.Serialize(Uv, stream, ref index);
                Extentions.Serialize(Normal, stream, ref index);
            }

            public void Deserialize(byte[] stream, ref int index)
            {
                Vertex.x = Converter.ToSingle(stream, ref index);
                Vertex.y = Converter.ToSingle(stream, ref index);
                Vertex.z = Converter.ToSingle(stream, ref index);
                // Color is four bytes, in r, g, b, a order.
                Color.r = stream[index++];
                Color.g = stream[index++];
                Color.b = stream[index++];
                Color.a = stream[index++];
                Uv.x = Converter.ToSingle(stream, ref index);
                Uv.y = Converter.ToSingle(stream, ref index);
                Normal.x = Converter.ToSingle(stream, ref index);
                Normal.y = Converter.ToSingle(stream, ref index);
                Normal.z = Converter.ToSingle(stream, ref index);
            }
        }
    }
}
