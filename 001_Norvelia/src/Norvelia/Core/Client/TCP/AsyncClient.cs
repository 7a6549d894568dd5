/*
 * Base for a connection client that tracks a connection state, holds replaceable callbacks and
 * queues inbound payloads, leaving the transport to subclasses through Start, SendData and the
 * async callbacks. Subclass I/O callbacks change mState and fill incomingMessageQueue; Update,
 * called by the owner, turns state changes into OnConnected or OnDisconnected and hands queued
 * payloads to OnMessage on its own thread. Start, Update, Disconnect and OnEndConnect are
 * synchronized and so never run at once on one instance.
 */
using System;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Norvelia.Core.Shared.Utilities;
using ConnectionState = TorlaNex.Utilities.ConnectionState;

namespace Norvelia.Core.Client.TCP
{
    public class AsyncClient
    {
        protected string hostName;
        protected int port;

        /// <summary>
        /// Set by Disconnect; a subclass checks it before posting another read.
        /// </summary>
        protected bool shuttingDown;

        protected TimeSpan localTimeOffset;

        public bool debugInformation { get; set; }
        public bool isConnected { get { return mState == ConnectionState.Connected; } }

        public ulong sentBytes { get; set; }
        public ulong recievedBytes { get; set; }

        public ulong sentMessages { get; set; }
        public ulong recievedMessages { get; set; }

        public bool messageCallbackInstantly { get; set; }

        public Guid Session { get; set; }

        public Action OnConnected { get; set; }
        public Action OnDisconnected { get; set; }
        public Action<string> OnDebugMessage { get; set; }
        protected Action<byte[]> OnMessage { get; set; }
        public Action<Exception> OnError { get; set; }

        protected ThreadSafeQueue<byte[]> incomingMessageQueue = new ThreadSafeQueue<byte[]>();

        protected ConnectionState mState = ConnectionState.Disconnected;
        /// <summary>
        /// Last state reported by Update. Changes are caught only by comparison at Update time:
        /// going from Disconnected to Connecting to Connected between two calls raises just
        /// OnConnected, and a round trip back to Disconnected raises nothing.
        /// </summary>
        protected ConnectionState mPreviousState = ConnectionState.Disconnected;

        public AsyncClient()
        {
            Session = Guid.Empty;
            ResetEvents();
        }

        /// <summary>
        /// If Start throws, OnError gets the exception and the state returns to Disconnected.
        /// </summary>
        public virtual void Connect(string host, int port)
        {
            try
            {
                hostName = host;
                this.port = port;

                mState = ConnectionState.Connecting;
                Start();
            }
            catch (Exception e)
            {
                OnError(e);
                mState = ConnectionState.Disconnected;
            }
        }

        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public virtual void Start()
        {
        }

        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public virtual void Update()
        {
            if (mState != mPreviousState)
            {
                mPreviousState = mState;
                RaiseStateChanged(mState);
            }

            // A throwing handler goes to RaiseError and the loop continues, so one bad payload
            // doesn't stall the rest.
            while (incomingMessageQueue.Count > 0)
            {
                var data = incomingMessageQueue.DequeueSafe();

                try
                {
                    //Send the data onward
                    OnMessage(data);
                }
                catch (Exception e)
                {
                    RaiseError(e);
                }
            }
        }

        /// <summary>
        /// No-op lambdas let every call site invoke handlers without null checks; any handlers
        /// attached before are dropped.
        /// </summary>
        public void ResetEvents()
        {
            OnConnected = () => { };
            OnDisconnected = () => { };
            OnDebugMessage = (a) => { };
            OnMessage = (a) => { };
            OnError = (a) => { };
        }

        public virtual void Stop()
        {
            // Update sits between Disconnect and ResetEvents so a pending OnDisconnected reaches
            // the current handler before it is cleared.
            Disconnect();
            Update();
            ResetEvents();
        }

        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public virtual void Disconnect()
        {
            if (mState != ConnectionState.Disconnected)
            {
                mState = ConnectionState.Disconnected;
                shuttingDown = true;
            }
        }

        protected virtual void SendMessage(byte[] msg)
        {
            SendData(msg);
        }

        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        protected virtual void OnEndConnect(IAsyncResult result)
        {
        }

        protected virtual void SendData(byte[] msg)
        {
        }

        protected virtual void OnEndWrite(IAsyncResult result)
        {
        }

        protected virtual void OnEndRecieve(IAsyncResult result)
        {
        }

        /// <summary>
        /// Connecting only produces the debug message.
        /// </summary>
        protected virtual void RaiseStateChanged(ConnectionState state)
        {
            OnDebugMessage("StateChanged: " + state);

            switch (state)
            {
                case ConnectionState.Connected:
                    OnConnected();
                    break;
                case ConnectionState.Disconnected:
                    OnDisconnected();
                    break;
            }
        }

        protected virtual void RaiseError(Exception e)
        {
            OnError(e);
        }
    }
}
