/*
 * Base client that keeps connection state, traffic counters, callback delegates and a thread-safe
 * queue of incoming messages, and leaves the transport to subclasses through the virtual Start,
 * SendData and completion hooks. Connect records host and port, marks the client Connecting and
 * calls Start. Receive code fills the queue and changes mState. Update, polled by the owner,
 * drains the queue into OnMessage and fires OnConnected or OnDisconnected when mState differs from
 * the state it last reported, so those callbacks run on the polling thread.
 */
using System;
using TorlaNex.Utilities;
using System.Runtime.CompilerServices;

namespace TorlaNex.Networking.Client.Networking
{
	public class AsyncClient : INetworkClient
	{
		/// <summary>
		/// Holds received messages until Update passes them to OnMessage; subclasses enqueue under
		/// a lock on the queue itself.
		/// </summary>
		protected ThreadSafeQueue<ByteArr> incomingMessageQueue = new ThreadSafeQueue<ByteArr>();
		
		protected string hostName;
		protected int port;
		protected ConnectionState mState = ConnectionState.Disconnected;
		/// <summary>
		/// The state Update last reported. Events come only from comparing it with mState, so a
		/// change and its reverse between two Update calls raise nothing.
		/// </summary>
		protected ConnectionState mPreviousState = ConnectionState.Disconnected;

		protected DateTime lastPingRequest;
		protected DateTime lastServerTimeRequest;
		/// <summary>
		/// Added to the local UTC clock by serverTime; zero until set.
		/// </summary>
		protected TimeSpan localTimeOffset;

		public bool debugInformation { get; set; }

		public bool isConnected => mState == ConnectionState.Connected;

		public ulong sentBytes { get; set; }

		public ulong recievedBytes { get; set; }

		public ulong sentMessages { get; set; }

		public ulong recievedMessages { get; set; }

		public bool messageCallbackInstantly { get; set; }

		public int ping { get; set; }

		public Guid session { get; set; }

		public Crypto encryptor;

		#region Core
		public AsyncClient() : base()
		{
			this.session = Guid.Empty;
			// Installs no-op callbacks so every event can be invoked without null checks.
			this.ResetEvents();
		}

		public virtual void Connect(string host, int port)
		{
			try
			{
				this.hostName = host;
				this.port = port;
				// Both fields are set together so Update sees no pending change; the Connecting
				// state is raised here directly instead.
				this.mState = this.mPreviousState = ConnectionState.Connecting;
				this.RaiseStateChanged(this.mState);

				this.Start();
			}
			catch (Exception e)
			{
				this.OnError(e);
				// Only mState is reset, so the next Update sees it differ from Connecting and
				// reports the failure through OnDisconnected.
				this.mState = ConnectionState.Disconnected;
			}
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public virtual void Start()
		{
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public virtual void Update() { 
			// Handler exceptions go to RaiseError, so one failing message does not stop the rest
			// of the queue from draining.
			while (incomingMessageQueue.Count > 0)
			{
				var message = incomingMessageQueue.DequeueSafe();
				try
				{
					this.OnMessage(message);
				}
				catch (Exception e)
				{
					this.RaiseError(e);
				}
			}

			if (this.mState != this.mPreviousState)
			{
				this.mPreviousState = this.mState;
				this.RaiseStateChanged(this.mState);
			}
		}

		/// <summary>
		/// GetSupportedAddressFamily is not touched here and stays null unless a caller sets it.
		/// </summary>
		public void ResetEvents()
		{
			this.OnConnected = () => { };
			this.OnDisconnected = (e) => { };
			this.OnDebugMessage = _ => { };
			this.OnMessage = (e) => { };
			this.OnError = (e) => { };
		}

		public virtual void Stop()
		{
			// Update runs before the reset so queued messages and OnDisconnected still reach the
			// current handlers.
			this.Disconnect(254);
			this.Update();
			this.ResetEvents();
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public virtual void Disconnect(byte reason)
		{
			// The reason is stored before the state change so the OnDisconnected raised by the
			// next Update carries it.
			this.DiconnectReason = reason;
			if (this.mState != ConnectionState.Disconnected)
			{
				this.mState = ConnectionState.Disconnected;
			}
		}

		public Action OnConnected { get; set; }

		public Action<byte> OnDisconnected { get; set; }

		public Action<string> OnDebugMessage { get; set; }

		public Action<ByteArr> OnMessage { get; set; }

		public Action<Exception> OnError { get; set; }

		public Func<IPv6SupportType> GetSupportedAddressFamily { get; set; }
		#endregion
		#region Data Layer Network
		
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected virtual void OnEndConnect(IAsyncResult result)
		{}

		public virtual void SendData(ByteArr msg, MessageProtocol protocol)
		{ }

		protected virtual void OnEndWrite(IAsyncResult result)
		{ }

		protected virtual void OnEndRecieve(IAsyncResult result)
		{ }
		#endregion
		#region Additional Core
		/// <summary>
		/// Only Connected and Disconnected have events; other states pass through silently.
		/// </summary>
		protected virtual void RaiseStateChanged(ConnectionState state)
		{
			switch (state)
			{
				case ConnectionState.Connected:
					this.OnConnected();
					break;
				case ConnectionState.Disconnected:
					this.OnDisconnected(this.DiconnectReason);
					break;
			}
		}

		protected virtual void RaiseError(Exception e)
		{
			this.OnError(e);
		}
		#region Crypto
		private byte DiconnectReason;

		/// <summary>
		/// Works in place on the buffer. Without an encryptor, or for null or empty data, the bytes
		/// pass unchanged.
		/// </summary>
		protected void Encrypt(ByteArr data)
		{
			if (this.encryptor != null && data != null && data.Length > 0)
			{
				this.encryptor.Encrypt(data);
			}
		}
		protected void Decrypt(ByteArr data)
		{
			if (this.encryptor != null && data != null && data.Length > 0)
			{
				this.encryptor.Decrypt(data);
			}
		}
		#endregion
		#endregion

		#region Time
		public DateTime serverTime => DateTime.UtcNow + this.localTimeOffset;
		#endregion
	}
}
