// Stand-in for the game's servers: the socket side (length-framed TCP, and UDP on port + 1).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Norvelia.StandIn.Server
{
    public partial class StandInServer : IDisposable
    {
        public const int DefaultSocketPort = 11500;
        public const int DefaultWebPort = 11580;

        private TcpListener tcpListener;
        private UdpClient udpClient;
        private readonly CancellationTokenSource stopping = new CancellationTokenSource();

        public int SocketPort { get; private set; }
        public int WebPort { get; private set; }

        /// <summary>
        /// Starts listening on 127.0.0.1. A socket port of 0 picks a free pair of ports (TCP and
        /// the UDP one above it); a web port of 0 picks a free one.
        /// </summary>
        public void Start(int socketPort, int webPort)
        {
            for (int attempt = 0; this.udpClient == null; attempt++)
            {
                this.tcpListener = new TcpListener(IPAddress.Loopback, socketPort);
                this.tcpListener.Start();
                this.SocketPort = ((IPEndPoint)this.tcpListener.LocalEndpoint).Port;
                try
                {
                    this.udpClient = new UdpClient(new IPEndPoint(IPAddress.Loopback, this.SocketPort + 1));
                }
                catch (SocketException) when (socketPort == 0 && attempt < 20)
                {
                    this.tcpListener.Stop();
                }
            }
            Task.Run(this.AcceptLoop);
            Task.Run(this.UdpLoop);
            this.StartWeb(webPort);
        }

        public void Dispose()
        {
            this.stopping.Cancel();
            this.tcpListener?.Stop();
            this.udpClient?.Dispose();
            this.StopWeb();
        }

        private async Task AcceptLoop()
        {
            while (!this.stopping.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await this.tcpListener.AcceptTcpClientAsync(this.stopping.Token);
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => this.Serve(client));
            }
        }

        /// <summary>
        /// Reads frames (4-byte little-endian length, then body) and answers each one.
        /// </summary>
        private async Task Serve(TcpClient client)
        {
            var connection = new Connection(client);
            try
            {
                var stream = client.GetStream();
                var header = new byte[4];
                while (!this.stopping.IsCancellationRequested)
                {
                    await stream.ReadExactlyAsync(header, this.stopping.Token);
                    int length = BitConverter.ToInt32(header, 0);
                    if (length < 0)
                    {
                        break;
                    }
                    var body = new byte[length];
                    await stream.ReadExactlyAsync(body, this.stopping.Token);
                    this.OnFrame(connection, body);
                }
            }
            catch (Exception e) when (e is IOException || e is EndOfStreamException || e is OperationCanceledException || e is ObjectDisposedException)
            {
            }
            finally
            {
                this.OnClosed(connection);
                client.Dispose();
            }
        }

        private async Task UdpLoop()
        {
            while (!this.stopping.IsCancellationRequested)
            {
                try
                {
                    var received = await this.udpClient.ReceiveAsync(this.stopping.Token);
                    // A 16-byte session GUID leads each datagram; the echo keeps the same layout.
                    if (received.Buffer.Length >= 16)
                    {
                        await this.udpClient.SendAsync(received.Buffer, received.Buffer.Length, received.RemoteEndPoint);
                    }
                }
                catch (SocketException)
                {
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// One socket client; frames to it are written whole, one at a time.
        /// </summary>
        public class Connection
        {
            private readonly TcpClient client;

            public Connection(TcpClient client)
            {
                this.client = client;
            }

            public void Send(byte[] body)
            {
                var frame = new byte[4 + body.Length];
                BitConverter.GetBytes(body.Length).CopyTo(frame, 0);
                body.CopyTo(frame, 4);
                lock (this)
                {
                    try
                    {
                        this.client.GetStream().Write(frame, 0, frame.Length);
                    }
                    catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
                    {
                    }
                }
            }
        }
    }
}
