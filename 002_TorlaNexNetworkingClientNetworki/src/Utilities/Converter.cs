/*
 * Each method reads or writes at buffer[offset] and moves offset past the bytes it used, so calls
 * chain along one frame; an int takes 4 bytes, lowest first, and a Guid takes 16 in Guid's own
 * byte layout.
 */
using System;

namespace TorlaNex.Utilities
{
	/// <summary>
	/// Reads and writes values at a running offset, little-endian, as the wire frames need.
	/// </summary>
	public static class Converter
	{
		public static int ToInt32(byte[] buffer, ref int offset)
		{
			// For example, bytes 01 02 00 00 give 0x0201, which is 513.
			int value = buffer[offset] | (buffer[offset + 1] << 8) | (buffer[offset + 2] << 16) | (buffer[offset + 3] << 24);
			offset += 4;
			return value;
		}

		public static Guid ToGUID(byte[] buffer, ref int offset)
		{
			var value = new Guid(new ReadOnlySpan<byte>(buffer, offset, 16));
			offset += 16;
			return value;
		}

		public static void Include(int value, byte[] buffer, ref int offset)
		{
			for (int i = 0; i < 4; i++)
			{
				buffer[offset++] = (byte)(value >> (8 * i));
			}
		}

		public static void Include(Guid value, byte[] buffer, ref int offset)
		{
			value.TryWriteBytes(new Span<byte>(buffer, offset, 16));
			offset += 16;
		}
	}
}
