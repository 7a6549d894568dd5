/*
 * Stores one bool as a Property with type code 5, written as a single byte: 1 for true, 0 for
 * false. When reading, only a byte equal to 1 gives true, and any other byte value gives false.
 */
namespace Shatter.Chunks.Properties
{
    using UnityEngine;
    public class Property_Bool : Property
    {
        public bool data;

        public Property_Bool() { }

        public Property_Bool(ID Event, bool data)
        {
            this.id = Event;
            this.data = data;
        }

        public override byte type
        {
            get
            {
                return 3 + 2;
            }
        }

        internal override int GetFileSize()
        {
            return 1;
        }

        internal override void OnSerialize(byte[] stream, ref int index)
        {
            Converter.Include(stream, data ? (byte)1 : (byte)0, ref index);
        }

        internal override void OnDeserialize(byte[] stream, ref int index)
        {
            data = stream[index++] == 1;
        }
    }
}
