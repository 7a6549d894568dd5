/*
 * Probes IP support and implements the client over a TCP connection plus a UDP socket on the next
 * port up. Start configures the TCP client and begins connecting. OnEndConnect then starts the TCP
 * and UDP receive loops, and the Connected event raised by Update launches a send thread. Incoming
 * TCP bytes are cut into length-prefixed frames, and UDP datagrams lose their 16-byte session
 * prefix; both are decrypted and queued for Update. Outgoing TCP messages wait in a locked list
 * that the send thread batches every 100 ms, while UDP messages are sent at once with the session
 * prefix.
 */
using TorlaNex.Utilities;
using TorlaNex.Utilities.NetMessage;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;

namespace TorlaNex.Networking.Client.Networking
{
	public static class IPv6Detection
	{
		/// <summary>
		/// Pings one public IPv6 and one IPv4 address with a 5 ms timeout. A version counts as
		/// supported whenever Send returns without throwing, whatever the reply status, and any
		/// other failure yields None.
		/// </summary>
		public static IPv6SupportType GetCurrentIpVersion()
		{
			try
			{
				bool supportsIpv4 = false;
				bool supportsIpv6 = false;

				// Check IPv6 availability
				try
				{
					using (Ping pingSender6 = new Ping())
					{
						pingSender6.Send("2001:4860:4860::8888", 5);
					}
					supportsIpv6 = true;
				}
				catch (Exception)
				{
				}

				// Check IPv4 availability
				try
				{
					using (Ping pingSender = new Ping())
					{
						pingSender.Send("8.8.8.8", 5);
					}
					supportsIpv4 = true;
				}
				catch (Exception)
				{
				}
				// eventually return the value:
				if (supportsIpv4 && supportsIpv6)

				{
					return IPv6SupportType.IPv4and6;

				}
				else if (!supportsIpv4 && supportsIpv6)

				{
					return IPv6SupportType.IPv6;

				}
				else if (supportsIpv4 && !supportsIpv6)

				{
					return IPv6SupportType.IPv4;

				}
				return IPv6SupportType.None;
			}
			catch (Exception)
			{
				return IPv6SupportType.None;
			}
		}
	}

	public class DualStackClient : AsyncClient
	{
		/// <summary>
		/// Replaced on each Start; the send thread keeps its own references so it can close the
		/// pair it served.
		/// </summary>
		protected TcpClient tcpClient;
		protected UdpClient udpClient;
		public bool udpDisabled { get; set; }

		/// <summary>
		/// 4 MiB, used for both socket buffer sizes and the read buffer.
		/// </summary>
		protected int bufferSize = 1024 * 1024 * 4;
		protected byte[] recieveBuffer;
		/// <summary>
		/// Accumulates TCP bytes across reads until whole frames can be cut out; bytes of an
		/// unfinished frame stay at its front.
		/// </summary>
		protected ByteArr previousRecieveBuffer = new ByteArr();
		protected Thread sendQueueProcessorThread;
		/// <summary>
		/// SendData adds to this list and the send thread batches it, both under a lock on the
		/// list.
		/// </summary>
		protected List<ByteArr> outgoingTcpMessageQueue;

		public DualStackClient():base()
		{
			// Current is read only by debug output that tells whether this is the newest instance.
			DualStackClient.Current = this;
			outgoingTcpMessageQueue = new List<ByteArr>();
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public override void Start()
		{
			var addressFamily = IPv6SupportType.None;
			// A caller-supplied GetSupportedAddressFamily takes precedence over the ping probe.
			if (GetSupportedAddressFamily == null)
			{
				addressFamily = IPv6Detection.GetCurrentIpVersion();
			}
			else
			{
				addressFamily = GetSupportedAddressFamily();
			}

			addressFamily = IPv6SupportType.IPv4;

			// None and IPv4 choose InterNetwork, the IPv6 values InterNetworkV6; each case creates
			// both sockets with the same family.
			switch (addressFamily)
			{
				case IPv6SupportType.None:
				case IPv6SupportType.IPv4:
					tcpClient = new TcpClient(AddressFamily.InterNetwork);
					udpClient = new UdpClient(AddressFamily.InterNetwork);
					break;
				case IPv6SupportType.IPv4and6:
				case IPv6SupportType.IPv6:
					tcpClient = new TcpClient(AddressFamily.InterNetworkV6);
					udpClient = new UdpClient(AddressFamily.InterNetworkV6);
					break;
				default:
					break;
			}

			// Keep-alive on, Nagle off and linger disabled; the 5 s timeouts apply to synchronous
			// socket calls.
			tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
			tcpClient.ReceiveBufferSize = bufferSize;
			tcpClient.SendBufferSize = bufferSize;
			tcpClient.SendTimeout = 5000;
			tcpClient.ReceiveTimeout = 5000;
			tcpClient.NoDelay = true;
			tcpClient.LingerState = new LingerOption(false,1);

			this.recieveBuffer = new byte[bufferSize];
			this.mState = ConnectionState.Connecting;
			this.OnDebugMessage("Beginning Connection to Server...");
			// The TcpClient is passed as state so the callback completes the same instance it
			// started.
			tcpClient.BeginConnect(hostName, port, OnEndConnect, tcpClient);
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public override void Disconnect(byte reason)
		{
			// The message is logged only on the actual transition; base.Disconnect then records
			// the reason.
			if (this.mState != ConnectionState.Disconnected)
			{
				this.OnDebugMessage("Disconnecting from Server...");
				this.mState = ConnectionState.Disconnected;
			}
			base.Disconnect(reason);
		}

		protected override void RaiseStateChanged(ConnectionState state)
		{
			switch (state)
			{
				case ConnectionState.Connected:
					// Each connection gets a fresh send thread, started before base raises
					// OnConnected.
					this.sendQueueProcessorThread = new Thread(ProcessOutgoingMessageQueue);
					this.sendQueueProcessorThread.Start();
					break;
				default:
					break;
			}

			base.RaiseStateChanged(state);
		}

		#region Tcp
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected override void OnEndConnect(IAsyncResult result)
		{
			try
			{
				var client = (TcpClient)result.AsyncState;
				client.EndConnect(result);

				// OnConnected fires on the next Update, which also starts the send thread.
				this.mState = ConnectionState.Connected;
				this.OnDebugMessage("Connected to Server...");

				client.GetStream().BeginRead(recieveBuffer, 0, recieveBuffer.Length, OnEndRecieve, client);

				// UDP talks to the server on port + 1, e.g. 7777 for a TCP port of 7776.
				this.udpClient.Connect(this.hostName, this.port + 1);
				udpClient.BeginReceive(OnEndRecieveUdp, this.udpClient);
			}
			catch (Exception e)
			{
				// Any failure while connecting or arming receives closes both sockets and
				// disconnects with reason 253.
				this.RaiseError(e);
				((TcpClient)result.AsyncState).Close();
				this.udpClient.Close();
				this.Disconnect(253);
			}
		}

		protected override void OnEndWrite(IAsyncResult result)
		{
			var client = (TcpClient)result.AsyncState;
			try
			{
				client.GetStream().EndWrite(result);
			}
			catch (Exception e)
			{
				this.RaiseError(e);
				this.Disconnect(254);
			}
		}

		protected override void OnEndRecieve(IAsyncResult result)
		{
			var client = (TcpClient)result.AsyncState;
			int messageRead = 0;
			try
			{
				messageRead = client.GetStream().EndRead(result);
				// A zero-byte read means the peer closed the stream. Returning here also skips
				// re-arming in finally, because messageRead is not positive.
				if (messageRead <= 0)
				{
					// Stale Connection
					Disconnect(254);
					return;
				}

				int initalSize = previousRecieveBuffer.Length;

				previousRecieveBuffer.SetLength(initalSize + messageRead);

				Buffer.BlockCopy(recieveBuffer, 0, previousRecieveBuffer, initalSize, messageRead);

				if (this.debugInformation)
				{
					var text = "Recieved ";
					for (int i = 0; i < previousRecieveBuffer.Length; i++)
					{
						text += " " + previousRecieveBuffer[i];
					}
					this.OnDebugMessage(text);
				}

				int totalExtracted = 0;
				int consumed = 0;
				// Each frame is a four-byte length, read by Converter.ToInt32 (which advances
				// totalExtracted), followed by that many bytes. Example: 17 buffered bytes holding
				// a 10-byte frame and 3 bytes of the next header give size 10 with totalExtracted
				// 4. Since 17 >= 14, the frame is extracted and consumed becomes 14. The test 17 >
				// 18 fails, so the loop stops and the 3 bytes move to the front.
				if (previousRecieveBuffer.Length > 4)
				{
					int currentMessageSize = 0;
					currentMessageSize = Converter.ToInt32(previousRecieveBuffer, ref totalExtracted);
					if (debugInformation)this.OnDebugMessage("Read Size " + currentMessageSize);
					while (previousRecieveBuffer.Length >= currentMessageSize + totalExtracted)
					{
						// A negative length discards everything buffered.
						if(currentMessageSize < 0)
						{
							previousRecieveBuffer.SetLength(0); 
							break;
						}

						// Each frame gets its own pooled buffer and is decrypted before it is
						// queued.
						var incomingMessageBuffer = ObjectPool<ByteArr>.Get(true);
						incomingMessageBuffer.SetLength(currentMessageSize);

						Buffer.BlockCopy(previousRecieveBuffer, totalExtracted, incomingMessageBuffer, 0, currentMessageSize);

						Decrypt(incomingMessageBuffer);

						lock (incomingMessageQueue)
						{
							incomingMessageQueue.Enqueue(incomingMessageBuffer);
						}
						totalExtracted += currentMessageSize;
						consumed = totalExtracted;

						// Another header is read only when more than four bytes remain past the
						// last frame.
						if (previousRecieveBuffer.Length > totalExtracted + 4) // Update Message Size
						{
							currentMessageSize = Converter.ToInt32(previousRecieveBuffer, ref totalExtracted);
						}
						else break;
					}
				}

				// Shifts the unconsumed bytes to the start so the next read appends after them.
				int offset = 0;
				for (int i = consumed; i < previousRecieveBuffer.Length; i++)
				{
					previousRecieveBuffer[offset] = previousRecieveBuffer[i];
					offset++;
				}
				previousRecieveBuffer.SetLength(previousRecieveBuffer.Length - consumed);

			}
			catch (Exception e)
			{
				if (messageRead <= 0)
				{
					// Stale Connection; an earlier connection closed by its send thread leaves the
					// current one alone.
					if (client == this.tcpClient) this.Disconnect(254);
				}
				else
				{
					// A processing error drops the buffered bytes rather than resuming inside a
					// half-parsed frame.
					this.RaiseError(e);
					this.previousRecieveBuffer.SetLength(0);
				}
			}
			finally
			{
				try
				{
					// The next read is armed only after a successful read while still Connected,
					// which ends the loop on close, error or disconnect.
					if (messageRead > 0 && this.mState == ConnectionState.Connected)
					{
						client.GetStream().BeginRead(recieveBuffer, 0, recieveBuffer.Length, OnEndRecieve, client);
					}
				}
				catch (Exception e)
				{
					this.RaiseError(e);
					this.Disconnect(254);
				}
			}
		}
		#endregion
		#region Udp
		protected void OnEndRecieveUdp(IAsyncResult result)
		{
			var udpClient = result.AsyncState as UdpClient;
			byte[] data = null;
			try
			{
				IPEndPoint remoteEndPoint = null;
				data = udpClient.EndReceive(result, ref remoteEndPoint);
				// The next receive is armed before this datagram is processed.
				udpClient.BeginReceive(OnEndRecieveUdp, udpClient);
			}
			catch (ObjectDisposedException)
			{
				// Closed with its connection by the send thread.
			}
			catch (Exception e)
			{
				this.RaiseError(e);
			}
			finally
			{
				ByteArr arr = ObjectPool<ByteArr>.Get(true);
				try
				{
					// A datagram starts with a 16-byte GUID that ToGUID reads past. The rest is
					// copied into a second pooled buffer, decrypted and queued.
					if(data != null && data.Length > 0)
					{
						arr.SetLength(data.Length);

						for(int i = 0; i < arr.Length; i++)
						{
							arr[i] = data[i];
						}

						int offset = 0;
						Converter.ToGUID(arr, ref offset);

						var trimmed = ObjectPool<ByteArr>.Get(true);
						trimmed.SetLength(arr.Length - offset);

						for(int i = 0; i < trimmed.Length; i++)
						{
							trimmed[i] = arr[offset];
							offset++;
						}

						ObjectPool<ByteArr>.Return(arr);

						arr = trimmed;

						this.Decrypt(arr);

						lock (incomingMessageQueue)
						{
							incomingMessageQueue.Enqueue(arr);
						}
					}
				}
				catch(Exception e)
				{
					this.RaiseError(e);
				}
			}
		}
		#endregion
		public override void SendData(ByteArr bytes, MessageProtocol protocol)
		{
			// A message sent while disconnected goes back to the pool and is dropped.
			if (this.mState == ConnectionState.Disconnected)
			{
				Debugger.OnDebug("Unable to send message because i'm Disconnected!");

				ObjectPool<ByteArr>.Return(bytes);
				return;
			}

			try
			{
				// Encryption is done in place before either path, so both the UDP datagram and the
				// TCP frame carry the encrypted payload.
				this.Encrypt(bytes);
				if (protocol == MessageProtocol.Udp && !this.udpDisabled)
				{
					// Without a session the UDP message is not sent at all.
					if (this.session == Guid.Empty)
					{
						return;
					}

					try
					{
						
						var udpRecievedBytes = ObjectPool<ByteArr>.Get(true);

						// The layout mirrors OnEndRecieveUdp, with 16 session bytes and then the
						// payload: a 20-byte message gives a 36-byte datagram.
						udpRecievedBytes.SetLength(16 + bytes.Length);

						int outputIndex = 0;
						Converter.Include(this.session, udpRecievedBytes, ref outputIndex);

						for (int i = 0; i < bytes.Length; i++)
						{
							udpRecievedBytes[outputIndex] = bytes[i];
							outputIndex++;
						}

						udpClient.BeginSend(udpRecievedBytes, udpRecievedBytes.Length, OnEndSendUdp, udpClient);

						// Only the source buffer goes back to the pool here.
						ObjectPool<ByteArr>.Return(bytes);
						return;
					}
					catch(Exception e)
					{
						// If building or sending the datagram fails, execution falls through and
						// the message, without the session prefix, is queued for TCP.
						this.RaiseError(e);
					}
				}

				lock (this.outgoingTcpMessageQueue)
				{
					// The send thread frames and writes this on its next pass, within about 100
					// ms.
					this.outgoingTcpMessageQueue.Add(bytes);
				}
			}
			catch (Exception e)
			{
				this.RaiseError(e);
				this.Disconnect(254);
			}
		}


		static DualStackClient Current;
		/// <summary>
		/// Set by DebugSendThread to log every pass of the send loop.
		/// </summary>
		bool D_Send;

		protected void OnEndSendUdp(IAsyncResult result)
		{
			var client = (UdpClient)result.AsyncState;
			try
			{
				client.EndSend(result);
			}
			catch (Exception e)
			{
				this.RaiseError(e);
				this.Disconnect(254);
			}
		}

		protected void ProcessOutgoingMessageQueue()
		{
			this.OnDebugMessage("Starting Send Thread");
			// Captures this connection's sockets so the pair it served is closed even if Start has
			// since replaced the fields.
			var client = this.tcpClient;
			var udp = this.udpClient;
			// Keeps running after a disconnect until the queued messages are flushed.
			while (this.mState == ConnectionState.Connected || outgoingTcpMessageQueue.Count > 0)
			{
				lock (this.outgoingTcpMessageQueue)
				{
					try
					{
						if (outgoingTcpMessageQueue.Count > 0)
						{
							if (D_Send) this.OnDebugMessage("Sending " + outgoingTcpMessageQueue.Count);

							// GetQueueBytes empties the list, so a batch built while the socket is
							// not connected is discarded.
							var bytes = GetQueueBytes(outgoingTcpMessageQueue);

							if (tcpClient.Connected)
							{
								tcpClient.GetStream().BeginWrite(bytes, 0, bytes.Length, OnEndWrite, tcpClient);
							}
						}
					}
					catch (Exception e)
					{
						this.RaiseError(e);
					}
				}
				Thread.Sleep(100);
				if (D_Send) this.OnDebugMessage(this.mState + ":" + outgoingTcpMessageQueue.Count + (DualStackClient.Current == this).ToString());
			}

			if (client != null)
			{
				try
				{
					client.Close();
					udp.Close();
				}
				catch
				{
				}
			}
			// Clears tcpClient only if it still holds this thread's connection; OnEndRecieve uses
			// the same test before disconnecting.
			Interlocked.CompareExchange(ref this.tcpClient, null, client);
			this.OnDebugMessage("Disconnected from Server");
			this.OnDebugMessage("Ending Send Thread");

			// Clears the thread field only if no newer send thread has replaced it.
			Interlocked.CompareExchange(ref sendQueueProcessorThread, null, Thread.CurrentThread);
		}

		public void DebugSendThread()
		{
			D_Send = true;
			this.OnDebugMessage("Send Thread " + this.mState + ":" + (this == DualStackClient.Current).ToString() + ":" + this.sendQueueProcessorThread);
		}

		/// <summary>
		/// The caller must hold the list lock. Writes each message as a four-byte length followed
		/// by its bytes, the format OnEndRecieve parses, returns each buffer to the pool and clears
		/// the list. Messages of 3 and 5 bytes give 4 + 3 + 4 + 5 = 16 bytes.
		/// </summary>
		protected byte[] GetQueueBytes(List<ByteArr> messageCollection)
		{
			var size = messageCollection.Count * 4; // Buffer Offset size

			// Find Array Length
			for (int i = 0; i < messageCollection.Count; i++)
			{
				size += messageCollection[i].Length;
			}

			// Create 1 buffer for sending
			var bytes = new byte[size];

			// Clone All to 1 byte list
			int index = 0;
			for (int i = 0; i < messageCollection.Count; i++)
			{
				Converter.Include(messageCollection[i].Length, bytes, ref index);
				for (int j = 0; j < messageCollection[i].Length; j++)
				{
					bytes[index] = messageCollection[i][j];
					index++;
				}
				ObjectPool<ByteArr>.Return(messageCollection[i]);
			}
			messageCollection.Clear();

			return bytes;
		}
	}
}
