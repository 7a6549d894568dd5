namespace Shatter
{
    using System.IO;
    using Shatter.Chunks;
    using Shatter.Chunks.Properties;

    /// <summary>
    /// This structure is designed to be a holder for static configurations for how a Shatter Asset should behave.
    /// It manages what default properties the shards in a Shatter have, their physics properties, and what 
    /// terrain materials the Shatter can naturally generate on. Configurations can also be overridden for each 
    /// individual reference to better fit an aestetic theme.
    /// 
    /// This class is not a ScriptableObject to avoid being dependent on needing Unity to load, though serialized 
    /// files for this structure are still parsed from the Unity Editor
    /// </summary>
    public class Config : IDeserialize
    {
        /// <summary>
        /// The Black-Box data structure for the mesh data of a configuration.  This is a data container, and the 
        /// game never reads what is held in this variable, except for when loading.
        /// </summary>
        public ChunkCollection Collection;

        /// <summary>
        /// This structure holds the properties that are inherinetly added to a chunk when it is spawned.  These 
        /// proeprties can be overwritten later on, but they serve as the base for how a chunk behaves on spawn.
        /// </summary>
        public PropertyArray DefaultProperties;

        /// <summary>
        /// This structure holds the properties that can be overwritten on an individual basis.  This class contains
        /// a lookup to help query what overrides will be effected if requested at runtime.
        /// </summary>
        public PropertyOverrides[] Overrides;

        public string name { get; set; }

        /// <summary>
        /// Creates a new Struct for this structure
        /// </summary>
        /// <param name="Nodes">An array of chunks to populate this collection with.  Please note that this array will be used by reference and if alterations need to be made, the array should be copied to a separate variable before passing in.</param>
        public Config(Chunk[] Nodes = null)
        {
            // A null array becomes an empty collection, so Collection is never null after this
            // constructor.
            this.Collection = new ChunkCollection(Nodes == null? new Chunk[0] : Nodes);
            this.DefaultProperties = new PropertyArray();
            // Id 0 is the slot Definition.Instance.Detach reads as a Property_String for the
            // particle keyword, so every chunk starts as "Rubble" unless an override replaces it.
            this.DefaultProperties.Add(new Property_String(){ data = "Rubble", id = 0 });
            this.Overrides = new PropertyOverrides[0];
        }

        /// <summary>
        /// Deserialization Constructor
        /// </summary>
        /// <param name="stream">Raw Data</param>
        /// <param name="index">First byte in bytearray to start reading from.  This value will be the last valid byte on output.</param>
        public Config(byte[] stream, ref int index)
        {
            this.Deserialize(stream, ref index);
        }
        
        /// <summary>
        /// The total number of bytes that should be written to a binary data stream for this instance.
        /// </summary>
        public int FileSize
        {
            get
            {
                // One byte for the override count that Serialize writes between the defaults and
                // the overrides.
                int size = 1;
                size += Collection.FileSize;
                size += DefaultProperties.FileSize;
                for (int i = 0; i < Overrides.Length; i++)
                {
                    size += Overrides[i].FileSize;
                }
                return size;
            }
        }

        #region IFile

        public void Serialize(byte[] stream, ref int index)
        {
            Collection.Serialize(stream, ref index);
            DefaultProperties.Serialize(stream, ref index);
            // The count is stored in one byte, so only 0 to 255 overrides round-trip.
            stream.Include((byte)Overrides.Length, ref index);
            for (int i = 0; i < Overrides.Length; i++)
            {
                Overrides[i].Serialize(stream, ref index);
            }
        }

        public void Deserialize(byte[] stream, ref int index)
        {
            // Fields are read in the order Serialize writes them: collection, defaults, override
            // count, overrides.
            Collection = new ChunkCollection(stream, ref index);

            // Property.Create picks the subclass from the stream, and the cast throws
            // InvalidCastException if the stored property is not a PropertyArray.
            DefaultProperties = (PropertyArray)Property.Create(stream, ref index);
            Overrides = new PropertyOverrides[stream[index++]];
            for (int i = 0; i < Overrides.Length; i++)
            {
                Overrides[i] = new PropertyOverrides(stream, ref index);
            }
        }

        #endregion IFile
        
        /// <summary>
        /// Factory method for the UniquePool class for shatter
        /// </summary>
        /// <returns>a new instance of a configuration</returns>
        public static Config Create()
        {
            return new Config();
        }
    }
}
