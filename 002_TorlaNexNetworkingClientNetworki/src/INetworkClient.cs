/*
 * Contract for the networking clients: traffic counters, session and server time, callback
 * delegates, and the lifecycle of Connect, Start, Stop, Update and ResetEvents. Owners call
 * Connect, then poll Update so that queued messages and state changes reach the callbacks.
 */
using System;
using System.Runtime.CompilerServices;
using TorlaNex.Utilities;

namespace TorlaNex.Networking.Client.Networking
{
	public interface INetworkClient
	{
		bool debugInformation { get; set; }

		bool isConnected { get; }

		ulong sentBytes { get; set; }

		ulong recievedBytes { get; set; }

		ulong sentMessages { get; set; }

		ulong recievedMessages { get; set; }

		bool messageCallbackInstantly { get; set; }

		int ping { get; set; }

		DateTime serverTime { get; }

		Guid session { get; set; }

		Action OnConnected { get; set; }

		Action<byte> OnDisconnected { get; set; }

		Action<string> OnDebugMessage { get; set; }

		Action<ByteArr> OnMessage { get; set; }

		Action<Exception> OnError { get; set; }

		void Connect(string host, int port);

		void Start();

		void Stop();

		void Update();

		void ResetEvents();
	}
}
