namespace Shatter
{
    using System;
    using System.Text;

    /// <summary>
    /// This class adds static functions to Byte Arrays for interpretting primitives as bytes
    /// </summary>
    public static partial class Converter
    {
        /// <summary>
        /// Change this encoder if we want to change how a string is encoded into a byte array
        /// </summary>
        static readonly Encoding Encoder = new UTF8Encoding();

        #region Data Sizes

        /// <summary>
        /// Short is a 16-Bit Signed Integer
        /// </summary>
        public const int SizeOf_short = sizeof(short);

        /// <summary>
        /// ushort is a 16-Bit Unsigned Integer
        /// </summary>
        public const int SizeOf_ushort = sizeof(ushort);

        /// <summary>
        /// int is a 32-Bit Signed Integer
        /// </summary>
        public const int SizeOf_int = sizeof(int);

        /// <summary>
        /// uint is a 32-Bit Unsigned Integer
        /// </summary>
        public const int SizeOf_uint = sizeof(uint);


        /// <summary>
        /// float is a 32-Bit Floating Point Number
        /// </summary>
        public const int SizeOf_float = sizeof(float);
        

        /// <summary>
        /// double is a 64-Bit Floating Point Number
        /// </summary>
        public const int SizeOf_double = sizeof(double);


        /// <summary>
        /// long is a 64-Bit Signed Integer
        /// </summary>
        public const int SizeOf_long = sizeof(long);

        /// <summary>
        /// ulong is a 64-Bit Unsigned Integer
        /// </summary>
        public const int SizeOf_ulong = sizeof(ulong);


        /// <summary>
        /// GUID is a 128-Bit object, where no comparison can be done besides checking if two GUIDs are the same
        /// </summary>
        public const int SizeOf_GUID = 16;
        #endregion Data Sizes


        #region FromBits
        public static void Include(this byte[] bytes, byte value, ref int index)
        {
            bytes[index++] = value;
        }

        /// <summary>
        /// Copies the Guid's 16 in-memory bytes; ToGUID reads an int, two shorts and eight bytes in
        /// that same field order.
        /// </summary>
        public static unsafe void Include(this byte[] bytes, Guid value, ref int index)
        {
            fixed (byte* d = (&bytes[index]))
                *((Guid*)d) = value;
            index += Converter.SizeOf_GUID;
        }

        public static void Include(this byte[] bytes, string value, ref int index)
        {
            // Null and empty both write a zero length, and both read back as string.Empty.
            byte[] encoded = string.IsNullOrEmpty(value) ? null : Encoder.GetBytes(value);
            // The two-byte prefix holds the UTF-8 byte count, not the character count; "é" counts
            // as 2.
            bytes.Include(encoded == null ? (ushort)0 : (ushort)encoded.Length, ref index);
            if (encoded == null)
                return;
            
            Buffer.BlockCopy(encoded, 0, bytes, index, encoded.Length);
            index += encoded.Length;
        }

        #endregion FromBits
        #region ToBits

        public static int SizeOf_string(string value)
        {
            // Length prefix plus UTF-8 bytes, matching Include: "Rubble" is 2 + 6 = 8, null is 2.
            return Converter.SizeOf_ushort + Encoder.GetByteCount(value ?? string.Empty); 
        }

        public static unsafe Int16 ToInt16(this byte[] bytes, ref int index)
        {
            // Reads in machine byte order, the same order BitConverter uses in GetString.
            fixed (byte* b = &bytes[index])
            {
                // b stays pinned at the old offset, so advancing index before the read does not
                // change what is read.
                index += SizeOf_short;
                return *(Int16*)b;
            }
        }

        public static unsafe UInt16 ToUInt16(this byte[] bytes, ref int index)
        {
            fixed (byte* b = &bytes[index])
            {
                index += SizeOf_ushort;
                return *(UInt16*)b;
            }
        }

        public static unsafe Int32 ToInt32(this byte[] bytes, ref int index)
        {
            fixed (byte* b = &bytes[index])
            {
                index += SizeOf_int;
                return *(Int32*)b;
            }
        }

        public static unsafe UInt32 ToUInt32(this byte[] bytes, ref int index)
        {
            fixed (byte* b = &bytes[index])
            {
                index += SizeOf_uint;
                return *(UInt32*)b;
            }
        }

        public static unsafe float ToSingle(this byte[] bytes, ref int index)
        {
            fixed (byte* b = &bytes[index])
            {
                index += SizeOf_float;
                return *(float*)b;
            }
        }
        public static unsafe Int64 ToInt64(this byte[] bytes, ref int index)
        {
            fixed (byte* b = &bytes[index])
            {
                index += SizeOf_long;
                return *(Int64*)b;
            }
        }
        public static unsafe UInt64 ToUInt64(byte[] bytes, ref int index)
        {
            fixed (byte* b = &bytes[index])
            {
                index += SizeOf_long;
                return *(UInt64*)b;
            }
        }
        public static Guid ToGUID(this byte[] bytes, ref int index)
        {
            int x = bytes.ToInt32(ref index);
            short y = bytes.ToInt16(ref index), z = bytes.ToInt16(ref index);
            return new Guid(x, y, z, bytes[index++], bytes[index++], bytes[index++], bytes[index++], bytes[index++], bytes[index++], bytes[index++], bytes[index++]);
        }

        public static unsafe double ToDouble(this byte[] bytes, ref int index)
        {
            fixed (byte * b = &bytes[index])
            {
                index += SizeOf_double;
                return *(double*)b;
            }
        }

        public static string GetString(this byte[] bytes, ref int index)
        {
            // BitConverter also uses machine byte order, which matches the pointer-based writers
            // and readers.
            ushort length = System.BitConverter.ToUInt16(bytes, index);
            index += SizeOf_ushort;


            // A zero length yields an empty string and consumes only the prefix.
            if (length == 0)
                return string.Empty;

            string value = Encoder.GetString(bytes, index, length);
            index += length;
            return value;
        }
        #endregion ToBits
    }
}
