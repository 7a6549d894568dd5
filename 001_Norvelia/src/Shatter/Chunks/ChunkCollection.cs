using System;
using System.Linq;

namespace Shatter.Chunks
{
    /// <summary>
    /// Basilly a structure of chunks.
    /// Limited to 255 (byte.MaxValue)
    /// You must seperate out your chunks
    /// without limiting them to 255.
    /// </summary>
    public class ChunkCollection
    {
        /// <summary>
        /// All chunks.
        /// </summary>
        private Chunk[] ChunkInfo;

        /// <summary>
        /// Loads a modder definition of a chunkset.
        /// </summary>
        /// <param name="Nodes"></param>
        public ChunkCollection(Chunk[] Nodes)
        {
            ChunkInfo = Nodes;
        }

        /// <summary>
        /// A field used only as a loop counter. It holds the chunk count after loading.
        /// </summary>
        int i = 0;

        /// <summary>
        /// Loads a set of chunks
        /// from a stream. Index is the start point
        /// to start loading.
        /// </summary>
        public ChunkCollection(byte[] stream, ref int index)
        {
            // A stream with no bytes left at index loads as an empty collection.
            if (stream.Length <= index)
            {
                ChunkInfo = new Chunk[0];
            }
            else
            {
                // The count is one byte, so at most 255 chunks are read.
                i = stream[index++];
                ChunkInfo = new Chunk[i];
                for (i = 0; i < ChunkInfo.Length; i++)
                {
                    ChunkInfo[i] = new Chunk(stream, ref index);
                }
            }
        }

        /// <summary>
        /// Tells how large this structure is
        /// when loaded and stored.
        /// </summary>
        public int FileSize
        {
            get
            {
                // This throws for more than 255 chunks, because Serialize casts the count to a
                // byte.
                if (ChunkInfo.Length > byte.MaxValue)
                    throw new Exception("Too many references for ChunkCollection");
                // Starts at 1 for the chunk-count byte.
                int a = 1;
                for (int i = 0; i < ChunkInfo.Length; i++)
                    a += ChunkInfo[i].FileSize;
                return a;
            }
        }

        /// <summary>
        /// Writes the chunks to a stream.
        /// index is the index to start writing at.
        /// </summary>
        public void Serialize(byte[] stream, ref int index)
        {
            // Truncates above 255 chunks. Read FileSize first so that case throws.
            Converter.Include(stream, (byte)ChunkInfo.Length, ref index);

            for (int i = 0; i < ChunkInfo.Length; i++)
                ChunkInfo[i].Serialize(stream, ref index);
        }

        /// <summary>
        /// Returns a chunk at a certain index.
        /// </summary>
        public Chunk this[int i]
        {
            get
            {
                return ChunkInfo[i];
            }
        }

        /// <summary>
        /// How many chunks are in this collection
        /// </summary>
        public int Count
        {
            get
            {
                return ChunkInfo.Length;
            }
        }
    }
}
