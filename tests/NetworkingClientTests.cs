/*
 * Tests DualStackClient against a StandInServer or a bare TcpListener on loopback, forcing IPv4
 * through GetSupportedAddressFamily. Pump drives the client by calling Update every 10 ms until a
 * condition holds or ten seconds pass. The tests check echo over TCP and UDP, how a refused
 * connection is reported, how split and joined frames are reassembled, and which sockets an ending
 * send thread closes after a drop and a reconnect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Norvelia.StandIn.Server;
using TorlaNex.Networking.Client.Networking;
using TorlaNex.Utilities;
using Xunit;

public class NetworkingClientTests
{
    private static ByteArr Message(string text)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        // The pooled array is resized to the text's UTF-8 byte count before the bytes are copied
        // in one by one.
        var arr = ObjectPool<ByteArr>.Get(true);
        arr.SetLength(bytes.Length);
        for (int i = 0; i < bytes.Length; i++)
        {
            arr[i] = bytes[i];
        }
        return arr;
    }

    private static DualStackClient Client(List<string> received, List<Exception> errors)
    {
        var client = new DualStackClient { GetSupportedAddressFamily = () => IPv6SupportType.IPv4 };
        // Only the first m.Length bytes are decoded, so anything in the array past the message's
        // length is ignored.
        client.OnMessage = m => received.Add(Encoding.UTF8.GetString((byte[])m, 0, m.Length));
        client.OnError = e => { lock (errors) errors.Add(e); };
        return client;
    }

    private static bool Pump(DualStackClient client, Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (!condition() && DateTime.UtcNow < deadline)
        {
            client.Update();
            Thread.Sleep(10);
        }
        // The condition is checked once more after the loop, so a timeout returns false even if
        // the last Update made no progress.
        return condition();
    }

    [Fact]
    public void MessagesOverTcpAndUdpComeBackFromTheServer()
    {
        using var server = new StandInServer();
        server.Start(0, 0);
        var received = new List<string>();
        var client = Client(received, new List<Exception>());
        bool connected = false;
        client.OnConnected = () => connected = true;

        client.Connect("127.0.0.1", server.SocketPort);
        Assert.True(Pump(client, () => connected));
        client.SendData(Message("first"), MessageProtocol.Tcp);
        client.SendData(Message("second"), MessageProtocol.Tcp);
        // A session id is set only before the UDP send. The two TCP sends go out without one.
        client.session = Guid.NewGuid();
        client.SendData(Message("over udp"), MessageProtocol.Udp);

        Assert.True(Pump(client, () => received.Count == 3));
        // The messages are compared in sorted order, because the UDP reply may arrive at any point
        // between the TCP replies. Only the two TCP messages must keep their order.
        Assert.Equal(new[] { "first", "over udp", "second" }, received.OrderBy(m => m, StringComparer.Ordinal));
        Assert.True(received.IndexOf("first") < received.IndexOf("second"));
        client.Stop();
    }

    [Fact]
    public void ConnectingWhereNothingListensReportsTheError()
    {
        // Opening and stopping a listener on port 0 picks a free port. Nothing is listening there
        // afterwards.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var errors = new List<Exception>();
        var client = Client(new List<string>(), errors);
        byte reason = 0;
        client.OnDisconnected = r => reason = r;

        client.Connect("127.0.0.1", port);

        Assert.True(Pump(client, () => reason != 0));
        // A refused connection must disconnect with reason 253 and report exactly one
        // SocketException.
        Assert.Equal(253, reason);
        Assert.IsAssignableFrom<SocketException>(Assert.Single(errors));
        Assert.False(client.isConnected);
    }

    /// <summary>
    /// Frames that arrive together, and a length prefix that arrives apart from its body, are
    /// each read once and whole.
    /// </summary>
    [Fact]
    public void FramesArrivingTogetherOrSplitAreReadWhole()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var received = new List<string>();
        var client = Client(received, new List<Exception>());
        client.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
        using var peer = listener.AcceptTcpClient();
        var stream = peer.GetStream();
        // Each frame is a 4-byte length from BitConverter, in machine byte order, followed by the
        // ASCII text. For "ab" that is 6 bytes.
        Func<string, byte[]> frame = text => BitConverter.GetBytes(text.Length).Concat(Encoding.ASCII.GetBytes(text)).ToArray();

        // Two whole frames are sent, plus only the first 4 bytes of the third frame, which is its
        // length prefix.
        stream.Write(frame("ab").Concat(frame("cdef")).Concat(frame("xyz").Take(4)).ToArray());
        Assert.True(Pump(client, () => received.Count >= 2));
        // The sleep and the extra Update let the client consume the lone prefix before the body
        // arrives separately.
        Thread.Sleep(100);
        client.Update();
        stream.Write(Encoding.ASCII.GetBytes("xyz"));
        Assert.True(Pump(client, () => received.Count >= 3));

        Assert.Equal(new[] { "ab", "cdef", "xyz" }, received);
        client.Stop();
        listener.Stop();
    }

    private class HeldClient : DualStackClient
    {
        /// <summary>
        /// These expose the base class's protected TCP and UDP clients, so the test can hold the
        /// first connection's sockets after the client replaces them.
        /// </summary>
        public Socket TcpSocket => tcpClient.Client;
        public Socket UdpSocket => udpClient.Client;
    }

    /// <summary>
    /// A send thread that ends closes the sockets of its own connection, even one the peer
    /// dropped, and leaves those of a connection made again in the meantime.
    /// </summary>
    [Fact]
    public void AnEndingSendThreadClosesOnlyItsOwnConnection()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var client = new HeldClient { GetSupportedAddressFamily = () => IPv6SupportType.IPv4 };
        var ended = new ManualResetEventSlim();
        bool connected = false, reconnecting = false;
        byte reason = 0;
        client.OnConnected = () => connected = true;
        client.OnDisconnected = r => reason = r;
        client.OnDebugMessage = m =>
        {
            if (m == "Ending Send Thread") ended.Set();
            // Once reconnecting, each Beginning message waits for the previous send thread to end.
            // This holds the new connection back until the old thread has finished closing its
            // sockets.
            if (m.StartsWith("Beginning") && reconnecting) ended.Wait(5000);
        };
        client.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
        var peer = listener.AcceptTcpClient();
        Assert.True(Pump(client, () => connected));
        Socket tcp = client.TcpSocket, udp = client.UdpSocket;

        // With linger on and a timeout of 0, Close resets the connection instead of closing it
        // gracefully, so the client sees a dropped peer and reason 254.
        peer.LingerState = new LingerOption(true, 0);
        peer.Close();
        Assert.True(Pump(client, () => reason == 254));
        Assert.True(ended.Wait(5000));
        Assert.True(tcp.SafeHandle.IsClosed);
        Assert.True(udp.SafeHandle.IsClosed);
        listener.Stop();

        using var server = new StandInServer();
        server.Start(0, 0);
        var received = new List<string>();
        client.OnMessage = m => received.Add(Encoding.UTF8.GetString((byte[])m, 0, m.Length));
        connected = false;
        client.Connect("127.0.0.1", server.SocketPort);
        Assert.True(Pump(client, () => connected));
        ended.Reset();
        reconnecting = true;
        client.Disconnect(1);
        // The new connection starts right after the disconnect. The round trip that follows shows
        // the old send thread did not close the new sockets when it ended.
        client.Connect("127.0.0.1", server.SocketPort);
        Assert.True(Pump(client, () => client.isConnected));
        Assert.True(ended.IsSet);
        client.SendData(Message("after reconnecting"), MessageProtocol.Tcp);
        Assert.True(Pump(client, () => received.Count == 1));
        Assert.Equal("after reconnecting", received[0]);
        client.Stop();
    }
}
