#:project ../002_TorlaNexNetworkingClientNetworki/TorlaNex.Networking.csproj
// The networking client library in use: connects to the stand-in server (started first, as the
// README says), sends two messages over TCP and one over UDP, and prints what comes back.
// Run: dotnet run examples/DualStackExample.cs [host] [port]
using System.Text;
using System.Threading;
using TorlaNex.Networking.Client.Networking;
using TorlaNex.Utilities;

var host = args.Length > 0 ? args[0] : "127.0.0.1";
var port = args.Length > 1 ? int.Parse(args[1]) : 11500;
var client = new DualStackClient { GetSupportedAddressFamily = () => IPv6SupportType.IPv4 };
int received = 0;
bool connected = false, done = false;
client.OnConnected = () => { Console.WriteLine("connected to " + host + ":" + port); connected = true; };
client.OnDisconnected = reason => { Console.WriteLine("disconnected (" + reason + ")"); done = true; };
client.OnError = e => Console.WriteLine("error: " + e.Message);
client.OnMessage = message =>
{
    var bytes = ((byte[])message).AsSpan(0, message.Length).ToArray();
    Console.WriteLine("received " + Convert.ToHexString(bytes) + " \"" + Encoding.UTF8.GetString(bytes) + "\"");
    received++;
};

client.Connect(host, port);
while (!connected && !done)
{
    client.Update();
    Thread.Sleep(10);
}
if (!done)
{
    client.session = Guid.NewGuid();
    foreach (var (text, protocol) in new[] { ("hello over tcp", MessageProtocol.Tcp), ("second over tcp", MessageProtocol.Tcp), ("hello over udp", MessageProtocol.Udp) })
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        var message = ObjectPool<ByteArr>.Get(true);
        message.SetLength(bytes.Length);
        bytes.CopyTo((byte[])message, 0);
        Console.WriteLine("sent     " + Convert.ToHexString(bytes) + " \"" + text + "\" over " + protocol);
        client.SendData(message, protocol);
    }
    for (int i = 0; i < 300 && received < 3; i++)
    {
        client.Update();
        Thread.Sleep(10);
    }
}
client.Stop();
