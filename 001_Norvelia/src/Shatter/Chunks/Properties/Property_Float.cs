/*
 * Stores one float as a Property with type code 8, sized at 4 bytes by GetFileSize. The value is
 * written with Converter.Include and read with Converter.ToSingle, and both take the stream
 * position by ref.
 */
namespace Shatter.Chunks.Properties
{
    using UnityEngine;
    public class Property_Float : Property
    {
        public float data;
        public Property_Float() { }

        public Property_Float(ID Event,float data)
        {
            this.id = Event;
            this.data = data;
        }


        public override byte type {
            get
            {
                return 3 + 3 + 2;
            }
        }

        internal override int GetFileSize()
        {
            return 4;
        }

        internal override void OnSerialize(byte[] stream, ref int index)
        {
            Converter.Include(stream, data, ref index);
        }

        internal override void OnDeserialize(byte[] stream, ref int index)
        {
            data = Converter.ToSingle(stream, ref index);
        }
    }
}
