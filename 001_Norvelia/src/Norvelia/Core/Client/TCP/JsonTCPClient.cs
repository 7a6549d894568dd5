using System;
using System.Text;
using CoreManager = Norvelia.Core.Client.Modules.Manager;

namespace Norvelia.Core.Client.TCP
{
    /// <summary>
    /// A TCP client whose messages are UTF-8 JSON, one in each length-prefixed frame.
    /// </summary>
    public class JsonTCPClient<T> : AsyncTcpClient where T : class
    {
        /// <summary>
        /// Called from Update for each message that reads as a T.
        /// </summary>
        public Action<T> OnMessageRecieved { get; set; } = message => { };

        public override void Connect(string host, int port)
        {
            // ResetEvents clears OnMessage, so it is hooked again on every connect.
            this.OnMessage = this.Recieve;
            base.Connect(host, port);
        }

        public void SendMessage(T message)
        {
            this.SendData(Encoding.UTF8.GetBytes(CoreManager.Serialize(message)));
        }

        private void Recieve(byte[] data)
        {
            var message = CoreManager.Deserialize<T>(Encoding.UTF8.GetString(data));
            if (message == null)
            {
                this.OnDebugMessage("Dropped a message that is not a " + typeof(T).Name);
                return;
            }
            this.OnMessageRecieved(message);
        }
    }
}
