/*
 * A property carrying one string, stored as a 2-byte length followed by its UTF-8 bytes; a null
 * string writes length 0 and reads back as an empty string.
 */
namespace Shatter.Chunks.Properties
{
    public class Property_String : Property
    {
		/// <summary>
		/// Public For Unity
		/// </summary>
        public string data;

        public Property_String()
        {

        }

        /// <summary>
        /// The byte is cast straight to ID and becomes the property's id.
        /// </summary>
        public Property_String(byte type, string data)
        {
            this.id = (ID)type;
            this.data = data;
        }

        public override byte type{ get{ return (byte)2; } }

        internal override int GetFileSize()
        {
            return Converter.SizeOf_string(data);
        }

        internal override void OnSerialize(byte[] stream, ref int index)
        {
            stream.Include(data, ref index);
        }

        internal override void OnDeserialize(byte[] stream, ref int index)
        {
            data = stream.GetString(ref index);
        }
    }
}
