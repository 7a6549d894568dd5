// Stand-in for the game's servers: a console program that listens on this machine only.
using System;
using System.Threading;

namespace Norvelia.StandIn.Server
{
    public static class Program
    {
        /// <summary>
        /// Ports come from the arguments (socket port, web port) or from NORVELIA_SOCKET_PORT and
        /// NORVELIA_WEB_PORT; UDP listens on the socket port + 1.
        /// </summary>
        public static void Main(string[] args)
        {
            int socketPort = Setting(args, 0, "NORVELIA_SOCKET_PORT", StandInServer.DefaultSocketPort);
            int webPort = Setting(args, 1, "NORVELIA_WEB_PORT", StandInServer.DefaultWebPort);
            using var server = new StandInServer();
            server.Start(socketPort, webPort);
            Console.WriteLine("Stand-in server: socket tcp://127.0.0.1:{0}, udp {1}, web http://127.0.0.1:{2}/", server.SocketPort, server.SocketPort + 1, server.WebPort);
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
        }

        private static int Setting(string[] args, int index, string variable, int fallback)
        {
            string value = args.Length > index ? args[index] : Environment.GetEnvironmentVariable(variable);
            return int.TryParse(value, out int port) ? port : fallback;
        }
    }
}
