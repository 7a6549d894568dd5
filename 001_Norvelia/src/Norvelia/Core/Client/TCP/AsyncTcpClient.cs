/*
 * TCP transport for AsyncClient that frames each message as a four-byte BitConverter length
 * followed by the payload. Start opens a socket whose address family follows IPv6Detection.Result
 * and begins connecting; OnEndConnect marks it Connected and starts a read loop in which each
 * OnEndRecieve joins leftover bytes with the new read, queues complete payloads for the base
 * Update and keeps the incomplete tail in previousRecieveBuffer. The callbacks may run on other
 * threads than the caller, and a failed connect, send or write, or a negative length, reports an
 * error and disconnects.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Runtime.CompilerServices;
using TorlaNex.Networking.Client.Networking;
using ConnectionState = TorlaNex.Utilities.ConnectionState;

namespace Norvelia.Core.Client.TCP
{
    public class AsyncTcpClient : AsyncClient
    {
        protected TcpClient mClient;

        protected byte[] recieveBuffer;
        protected byte[] previousRecieveBuffer;
        /// <summary>
        /// Both the socket's receive buffer and recieveBuffer use this size, so one read returns at
        /// most 512 bytes and larger messages arrive over several reads.
        /// </summary>
        protected int mBufferSize = 512;
        public AsyncTcpClient() : base()
        {
        }

        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public override void Start()
        {
            // IPv4and6 and None still get an IPv4 socket; only a pure IPv6 result switches the
            // family.
            switch (IPv6Detection.Result)
            {
                case IPv6SupportType.None:
                case IPv6SupportType.IPv4:
                case IPv6SupportType.IPv4and6:
                    mClient = new TcpClient(AddressFamily.InterNetwork);
                    break;
                case IPv6SupportType.IPv6:
                    mClient = new TcpClient(AddressFamily.InterNetworkV6);
                    break;
            }
            mClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            mClient.NoDelay = true;
            mClient.LingerState = new LingerOption(false, 0);
            mClient.ReceiveBufferSize = mBufferSize;

            mClient.SendTimeout = 5000;
            mClient.ReceiveTimeout = 5000;

            recieveBuffer = new byte[mBufferSize];
            // A new connection reads again and keeps nothing of the last one's partial frame.
            shuttingDown = false;
            previousRecieveBuffer = null;

            mState = ConnectionState.Connecting;
            // The TcpClient is passed as the async state so the callback finishes the connect on
            // this exact socket even if mClient is replaced meanwhile.
            mClient.BeginConnect(hostName, port, new AsyncCallback(OnEndConnect), mClient);
        }

        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public override void Disconnect()
        {
            if (mState != ConnectionState.Disconnected)
            {
                mState = ConnectionState.Disconnected;
                shuttingDown = true;

                if (mClient != null)
                {
                    try
                    {
                        mClient.GetStream().Close();
                        mClient.Close();
                    }
                    catch
                    {
                        // Not connected yet, so there is no stream; the socket is still closed.
                        mClient.Close();
                    }
                }

                // Dropping the reference makes the next Start build a fresh socket; callbacks
                // still running hold the old client through their async state.
                mClient = null;
            }
        }

        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        protected override void OnEndConnect(IAsyncResult result)
        {
            try
            {
                TcpClient c = (TcpClient)result.AsyncState;
                c.EndConnect(result);

                //Start reading from the network
                mState = ConnectionState.Connected;
                // Connected is set before the first read is posted; the base Update then raises
                // OnConnected on its next call.
                c.GetStream().BeginRead(recieveBuffer, 0, recieveBuffer.Length, new AsyncCallback(OnEndRecieve), c);
            }
            catch (Exception e)
            {
                RaiseError(e);
                Disconnect();
            }
        }

        protected override void SendData(byte[] msg)
        {
            try
            {
                if (isConnected)
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        // Frame header: for a 3-byte message the blob is 7 bytes, the int 3 in
                        // this machine's byte order followed by the payload; the receiver decodes
                        // it with BitConverter.ToInt32 and so assumes the same order.
                        memoryStream.Write(BitConverter.GetBytes(msg.Length), 0, 4);
                        memoryStream.Write(msg, 0, msg.Length);

                        byte[] messageBlob = memoryStream.ToArray();

                        mClient.GetStream().BeginWrite(messageBlob, 0, messageBlob.Length, new AsyncCallback(OnEndWrite), mClient);
                    }
                }
            }
            catch (Exception e)
            {
                RaiseError(e);
                Disconnect();
            }
        }

        protected override void OnEndWrite(IAsyncResult result)
        {
            TcpClient client = (TcpClient)result.AsyncState;

            try
            {
                client.GetStream().EndWrite(result);
            }
            catch (Exception e)
            {
                RaiseError(e);
                Disconnect();
            }
        }

        protected override void OnEndRecieve(IAsyncResult result)
        {
            TcpClient client = (TcpClient)result.AsyncState;

            int bufferLength = 0;
            try
            {
                bufferLength = client.GetStream().EndRead(result);

                if (bufferLength <= 0)
                {
                    Disconnect();
                    return;
                }
            
                using (MemoryStream incomingDataStream = new MemoryStream())
                {
                    // Bytes of a frame left incomplete by the previous read go first, so a header
                    // or payload split across reads is joined again.
                    if (previousRecieveBuffer != null && previousRecieveBuffer.Length > 0)
                    {
                        incomingDataStream.Write(previousRecieveBuffer, 0, previousRecieveBuffer.Length);
                    }

                    incomingDataStream.Write(recieveBuffer, 0, bufferLength);

                    incomingDataStream.Position = 0;

                    int processedLength = 0;
                    bool invalidLength = false;
                    while (true)
                    {
                        try
                        {
                            if (incomingDataStream.Length - processedLength < 4)
                            {
                                break;
                            }

                            byte[] lengthBlock = new byte[4];
                            incomingDataStream.Read(lengthBlock, 0, 4);
                            int size = BitConverter.ToInt32(lengthBlock, 0);

                            if (size < 0)
                            {
                                invalidLength = true;
                                break;
                            }

                            // Added as long so a size near int.MaxValue can't overflow; an
                            // incomplete frame stops the loop and, header included, becomes the
                            // remainder.
                            if (incomingDataStream.Length < ((long)processedLength + size + 4))
                            {
                                break;
                            }
                       
                            byte[] data = new byte[size];
                            incomingDataStream.Read(data, 0, size);

                            incomingMessageQueue.EnqueueSafe(data);

                            processedLength += size + 4;

                            if (processedLength >= incomingDataStream.Length)
                            {
                                break;
                            }
                        }
                        catch (Exception)
                        {
                            break;
                        }
                    }

                    // A negative size means the stream can no longer be framed, so buffered bytes
                    // are dropped and the connection is closed; Disconnect also sets shuttingDown
                    // so the finally block posts no new read.
                    if (invalidLength)
                    {
                        previousRecieveBuffer = null;
                        RaiseError(new InvalidDataException("Invalid message length received"));
                        Disconnect();
                        return;
                    }

                    //if there is a remainder, save it off
                    if (processedLength < incomingDataStream.Length)
                    {
                        // Example: no leftover, and a 10-byte read holding one 3-byte frame plus
                        // three bytes of the next header gives processedLength 7, so bytes 7 to 9
                        // are saved and lead the next read's data.
                        previousRecieveBuffer = new byte[incomingDataStream.Length - processedLength];
                        // Seek is needed because the position may already sit past processedLength
                        // after reading a header whose payload wasn't complete.
                        incomingDataStream.Seek(processedLength, SeekOrigin.Begin);
                        incomingDataStream.Read(previousRecieveBuffer, 0, previousRecieveBuffer.Length);
                    }
                    else
                    {
                        previousRecieveBuffer = null;
                    }
                }
            }
            catch (Exception e)
            {
                // Still 0 here means EndRead itself threw, so there is no data to report.
                if (bufferLength <= 0)
                {
                    // A read of an earlier, closed connection leaves the current one alone.
                    if (client == mClient)
                        Disconnect();
                }
                else
                {
                    // Errors after data arrived are reported but keep the connection; the partial
                    // frame is discarded and reading resumes in the finally block.
                    RaiseError(e);
                    previousRecieveBuffer = null;
                }
            }
            finally
            {
                try
                {
                    // A new read is posted only after data arrived and no disconnect is in
                    // progress; a closed peer, a failed EndRead or a disconnect ends the loop.
                    if (bufferLength > 0 && shuttingDown == false)
                    {
                        for (int i = 0; i < recieveBuffer.Length; i++)
                        {
                            recieveBuffer[i] = 0;
                        }

                        client.GetStream().BeginRead(recieveBuffer, 0, recieveBuffer.Length, new AsyncCallback(OnEndRecieve), client);
                    }
                }
                catch (Exception e)
                {
                    RaiseError(e);
                    Disconnect();
                }
            }
        }
    }
}
