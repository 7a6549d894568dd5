namespace Shatter.Chunks.Properties
{
    /// <summary>
    /// A typed value attached to chunks. On disk each property is its type tag, its id, then the
    /// payload its subclass writes.
    /// </summary>
    public abstract class Property
    {
        /// <summary>
        /// What a property is for; stored as one byte.
        /// </summary>
        public enum ID : byte
        {
            /// <summary>
            /// The shard particle keyword ("Rubble" by default, Config).
            /// </summary>
            Shards,
            Array,
            OnDetach,
            OnCollide,
            OnConsume,
            Boom,
            PropagateSupport,
            SpawnChildObject,
            Gravity,
            DisableNotifications,
            Particle,
            SoundLoop,
            SoundInstance,
            /// <summary>
            /// Definition.BuildingType flags, as a Property_Float in the definition-wide override.
            /// </summary>
            PropertyMask,
            /// <summary>
            /// Definition.ScorePerChunk, as a Property_Float in the definition-wide override.
            /// </summary>
            ScorePerChunk,
            /// <summary>
            /// A chunk's TypeMask, as a Property_Float; replaces the support bit worked out from
            /// the chunk's place.
            /// </summary>
            TypeMask,
        }

        /// <summary>
        /// Type tags of the property classes outside this folder; the classes here use 1, 2, 4, 5
        /// and 8.
        /// </summary>
        public enum Type : byte
        {
            Range = 9,
            Fly,
            Collision,
            Detach,
            Shard,
            Spawn,
            Random,
        }

        public ID id;

        public abstract byte type { get; }

        internal abstract int GetFileSize();
        internal abstract void OnSerialize(byte[] stream, ref int index);
        internal abstract void OnDeserialize(byte[] stream, ref int index);

        /// <summary>
        /// One byte for the type tag, one for the id, then the payload.
        /// </summary>
        public int FileSize
        {
            get { return 2 + GetFileSize(); }
        }

        public void Serialize(byte[] stream, ref int index)
        {
            stream.Include(type, ref index);
            stream.Include((byte)id, ref index);
            OnSerialize(stream, ref index);
        }

        /// <summary>
        /// Reads the type tag, builds that property, then reads its id and payload.
        /// </summary>
        public static Property Create(byte[] stream, ref int index)
        {
            Property p;
            switch (stream[index++])
            {
                case 1: p = new PropertyArray(); break;
                case 2: p = new Property_String(); break;
                case 4: p = new Property_Vector3(); break;
                case 5: p = new Property_Bool(); break;
                case 8: p = new Property_Float(); break;
                case (byte)Type.Range: p = new PropertyBoom(); break;
                case (byte)Type.Fly: p = new PropertyFly(); break;
                case (byte)Type.Collision: p = new PropertyOnCollide(); break;
                case (byte)Type.Detach: p = new PropertyOnDetach(); break;
                case (byte)Type.Shard: p = new PropertyShards(); break;
                case (byte)Type.Spawn: p = new PropertySpawn(); break;
                case (byte)Type.Random: p = new RandomPropertyArray(); break;
                default: throw new System.Exception("Bad Property type " + stream[index - 1]);
            }
            p.id = (ID)stream[index++];
            p.OnDeserialize(stream, ref index);
            return p;
        }
    }
}
