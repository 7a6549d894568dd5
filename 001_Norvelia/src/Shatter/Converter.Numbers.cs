namespace Shatter
{
    /// <summary>
    /// The number writers, in the machine byte order the readers in Converter.cs use.
    /// </summary>
    public static partial class Converter
    {
        public static unsafe void Include(this byte[] bytes, ushort value, ref int index)
        {
            fixed (byte* b = &bytes[index])
                *(ushort*)b = value;
            index += SizeOf_ushort;
        }

        public static unsafe void Include(this byte[] bytes, float value, ref int index)
        {
            fixed (byte* b = &bytes[index])
                *(float*)b = value;
            index += SizeOf_float;
        }
    }
}
