using System;

namespace TorlaNex.Utilities
{
	public enum MessageProtocol
	{
		Udp, Tcp
	}

	public enum ConnectionState
	{
		Disconnected, Connecting, Connected
	}

	public static class Debugger
	{
		public static Action<string> OnDebug = _ => { };
	}

	/// <summary>
	/// Encrypts and decrypts a payload in place. The library makes none: the caller hands one in
	/// through AsyncClient.encryptor.
	/// </summary>
	public abstract class Crypto
	{
		public abstract void Encrypt(ByteArr data);

		public abstract void Decrypt(ByteArr data);
	}
}

namespace TorlaNex.Utilities.NetMessage
{
}
