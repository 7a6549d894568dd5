/*
 * A property holding an ordered list of child properties, written as a one-byte count followed by
 * each child's own serialized form. Reading goes back through Property.Create, so children may be
 * of any property type, arrays included.
 */
using System.IO;
using System.Collections.Generic;

namespace Shatter.Chunks.Properties
{
    public class PropertyArray : Property
    {
        List<Property> Properties;

        public PropertyArray()
        {
            Properties = new List<Property>();
        }

        public int Length{ get{ return Properties.Count; } }

        public Property this[int i]{ get{ return Properties[i]; } }

        public void Add(Property p)
        {
            Properties.Add(p);
        }

        /// <summary>
        /// The first child with this id that is a T.
        /// </summary>
        public bool TryGet<T>(ID id, out T p) where T : Property
        {
            // Linear scan in insertion order; a child with a matching id but another type is
            // skipped, so a later child of type T can still match.
            for (int i = 0; i < Properties.Count; i++)
            {
                if (Properties[i].id == id && Properties[i] is T)
                {
                    p = (T)Properties[i];
                    return true;
                }
            }
            p = null;
            return false;
        }

        public override byte type { get { return (byte)1; } }

        internal override int GetFileSize()
        {
            // One byte for the count written in OnSerialize, plus each child's full size.
            int size = 1;
            for (int i = 0; i < Properties.Count; i++)
            {
                size += Properties[i].FileSize;
            }
            return size;
        }

        internal override void OnSerialize(byte[] stream, ref int index)
        {
            // The count is a single byte, so the reader expects at most 255 children.
            stream.Include((byte)Properties.Count, ref index);
            for (int i = 0; i < Properties.Count; i++)
            {
                Properties[i].Serialize(stream, ref index);
            }
        }

        internal override void OnDeserialize(byte[] stream, ref int index)
        {
            // The count byte sets the capacity, and the loop reads exactly that many children; a
            // count of 0 leaves the array empty.
            Properties = new List<Property>(stream[index++]);
            for (int i = 0; i < Properties.Capacity; i++)
            {
                Properties.Add(Property.Create(stream, ref index));
            }
        }
    }
}
