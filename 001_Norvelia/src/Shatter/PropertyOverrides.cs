using System;
using System.Linq;
using Shatter.Chunks.Properties;

namespace Shatter
{
    /// <summary>
    /// This is an optional data structure that only gets used during FileType.Properties.
    /// This collection is used to take a ChunkCollection and multiple their data
    /// so a mapper doesn't have to load the same textures all over the place,
    /// while benefiting from vertex array instancing.
    /// </summary>
    public class PropertyOverrides
    {
        /// <summary>
        /// Index is this chunks identification.
        /// </summary>
        public byte Index;
        /// <summary>
        /// property is the definition of this chunk.
        /// </summary>
        public PropertyArray property;

        /// <summary>
        /// For modders.
        /// </summary>
        public PropertyOverrides()
        {
            this.property = new PropertyArray();
        }

        /// <summary>
        /// Loads from memory
        /// </summary>
        public PropertyOverrides(byte[] stream, ref int index)
        {
            Deserialize(stream, ref index);
        }

        /// <summary>
        /// How many bytes does this structure take up?
        /// </summary>
        public int FileSize
        {
            get
            {
                // 1 byte for Index, plus the property data.
                return 1 + property.FileSize;
            }
        }

        public void Serialize(byte[] stream, ref int index)
        {
            Converter.Include(stream, Index, ref index);
            property.Serialize(stream, ref index);
        }

        public void Deserialize(byte[] stream, ref int index)
        {
            this.Index = stream[index++];
            // This cast throws if the stored property is not a PropertyArray.
            this.property = (PropertyArray)Shatter.Chunks.Properties.Property.Create(stream, ref index);
        }
    }
}
