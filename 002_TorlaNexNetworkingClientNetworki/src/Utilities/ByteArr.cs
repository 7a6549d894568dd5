using System;

namespace TorlaNex.Utilities
{
	/// <summary>
	/// A growable byte buffer. It converts to its live backing array, which may be longer than
	/// Length, so socket calls and Buffer.BlockCopy work on it directly.
	/// </summary>
	public class ByteArr
	{
		private byte[] buffer = new byte[16];

		public int Length { get; private set; }

		public byte this[int index]
		{
			get { return this.buffer[index]; }
			set { this.buffer[index] = value; }
		}

		public void SetLength(int length)
		{
			if (length > this.buffer.Length)
			{
				Array.Resize(ref this.buffer, Math.Max(length, this.buffer.Length * 2));
			}
			this.Length = length;
		}

		public static implicit operator byte[](ByteArr arr)
		{
			return arr.buffer;
		}
	}
}
