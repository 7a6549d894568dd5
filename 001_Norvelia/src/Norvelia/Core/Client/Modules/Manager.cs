/*
 * Holds the SDK's static state and its one live MonoBehaviour. Init loads AppSettings, creates a
 * persistent GameObject with a ThreadedDelegate, loads every module kind and calls OnLoad on each.
 * Web operations post JSON over a shared HttpClient and answer on the main thread. Socket messages
 * arrive through a JsonTCPClient pumped in Update, so OnSocketOp keeps CurrentGroups on the main
 * thread. Both Shutdown and an unplanned destroy end in Unload.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Norvelia.Core.Client.TCP;
using Norvelia.Core.Client.Utilities;
using Norvelia.Core.Shared.Models.Client;
using UnityEngine;
using ServerHosts = Norvelia.Manager.ServerHosts;

namespace Norvelia.Core.Client.Modules
{
    /// <summary>
    /// The SDK's running core behind Norvelia.Manager: settings, modules, session, the web API and
    /// the socket.
    /// </summary>
    public class Manager : MonoBehaviour
    {
        #region Settings

        /// <summary>
        /// The host of each server; only Local, this machine, ships filled in. The web and socket
        /// ports come from NORVELIA_WEB_PORT and NORVELIA_SOCKET_PORT, else the stand-in server's.
        /// </summary>
        public static readonly Dictionary<ServerHosts, string> Hosts = new Dictionary<ServerHosts, string>
        {
            { ServerHosts.Local, "127.0.0.1" },
            { ServerHosts.Test, "" },
            { ServerHosts.QA, "" },
            { ServerHosts.Live, "" }
        };

        /// <summary>
        /// A single client serves every web call; HttpClient is built to be reused across requests
        /// and threads.
        /// </summary>
        private static readonly HttpClient http = new HttpClient();

        /// <summary>
        /// NORVELIA_WEB_PORT=8080 gives 8080, while an unset or non-numeric value such as "abc"
        /// gives the fallback.
        /// </summary>
        private static int Port(string variable, int fallback)
        {
            return int.TryParse(Environment.GetEnvironmentVariable(variable), out int port) ? port : fallback;
        }

        #endregion

        #region State

        public static Manager instance;
        public static bool initialized;
        public static bool initializing;
        public static bool online;
        public static bool connected;
        public static AppSettings Settings;
        public static SessionModel activeSession { get; set; }
        public static Dictionary<string, GroupModel> CurrentGroups = new Dictionary<string, GroupModel>();
        public static float User_Location_Latitude;
        public static float User_Location_Longitude;

        /// <summary>
        /// Module lists by kind, filled by Init and emptied by Unload; being static, they are not
        /// tied to any one Manager object.
        /// </summary>
        private static readonly Dictionary<Modules, List<IModule>> modules = new Dictionary<Modules, List<IModule>>();

        public JsonTCPClient<SocketOpModel> client;

        #endregion

        #region Life Cycle

        /// <summary>
        /// Loads the app settings, then every module, and calls the ready handler.
        /// </summary>
        public static void Init(Action readyHandler, Action requiresUpdateHandler)
        {
            initializing = true;
            Settings = Resources.Load<AppSettings>("AppSettings");
            // AddComponent runs Awake at once, so the ThreadedDelegate exists before any OnLoad
            // can schedule work through it.
            instance = new GameObject("Norvelia").AddComponent<Manager>();
            DontDestroyOnLoad(instance.gameObject);

            // All kinds are loaded before any OnLoad runs, so a module's OnLoad can already find
            // the others through GetModules.
            modules[Modules.Accounts] = global::Norvelia.Accounts.Utils.LoadModules();
            modules[Modules.Data] = global::Norvelia.Data.Utils.LoadModules();
            modules[Modules.Ads] = global::Norvelia.Ads.Utils.LoadModules();
            modules[Modules.Analytics] = global::Norvelia.Analytics.Utils.LoadModules();
            modules[Modules.Events] = global::Norvelia.Events.Utils.LoadModules();
            foreach (var list in modules.Values)
            {
                foreach (var module in list)
                {
                    module.OnLoad();
                }
            }

            online = true;
            initialized = true;
            initializing = false;
            // Runs after every OnLoad, so callers may use any module from the handler.
            readyHandler?.Invoke();
        }

        private void Awake()
        {
            this.gameObject.AddComponent<ThreadedDelegate>();
        }

        private void Update()
        {
            // Received socket messages are handed out during this call, so OnSocketOp runs on the
            // main thread.
            this.client?.Update();
        }

        /// <summary>
        /// Unloads and destroys the manager, then calls back.
        /// </summary>
        public void Shutdown(Action completionHandler)
        {
            // Unload sets instance to null first, so the OnDestroy that Destroy triggers later
            // finds a mismatch and does not unload again. Unity defers Destroy to the end of the
            // frame, so the completion handler runs before that.
            this.Unload();
            Destroy(this.gameObject);
            completionHandler?.Invoke();
        }

        /// <summary>
        /// A manager destroyed without Shutdown, as when the application quits, unloads too.
        /// </summary>
        private void OnDestroy()
        {
            // Only the registered manager unloads. After Shutdown, instance is already null, and
            // any other Manager object leaves the shared static state alone.
            if (ReferenceEquals(instance, this))
            {
                this.Unload();
            }
        }

        /// <summary>
        /// Unloads the modules, closes the socket and forgets the session.
        /// </summary>
        private void Unload()
        {
            foreach (var list in modules.Values)
            {
                foreach (var module in list)
                {
                    module.OnUnload();
                }
            }
            modules.Clear();
            this.Disconnect();
            // One last pump after Disconnect, while the session and groups are still set, lets the
            // client hand out what it has queued.
            this.client?.Update();
            activeSession = null;
            CurrentGroups.Clear();
            initialized = online = false;
            instance = null;
        }

        public static List<IModule> GetModules(Modules type)
        {
            return modules.TryGetValue(type, out var list) ? list : null;
        }

        public static RuntimePlatform GetPlatform()
        {
            return Application.platform;
        }

        #endregion

        #region JSON

        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// Null (or the default) for empty or malformed text.
        /// </summary>
        public static T Deserialize<T>(string text)
        {
            try
            {
                // default(T) is null for classes and 0 for int; only JsonException is caught.
                return string.IsNullOrEmpty(text) ? default(T) : JsonConvert.DeserializeObject<T>(text);
            }
            catch (JsonException)
            {
                return default(T);
            }
        }

        #endregion

        #region Web

        /// <summary>
        /// Posts the operation to the web API of the set server. The handler gets, on the main
        /// thread, the answer's body, or on failure a text that leads with the HTTP status.
        /// </summary>
        public static void SendWebOp(OpModel op, Action<bool, string> responseHandler)
        {
            // Without a host, the handler is answered at once on the caller's thread and nothing
            // is sent.
            var host = Hosts[Settings.Server];
            if (string.IsNullOrEmpty(host))
            {
                responseHandler?.Invoke(false, string.Format("No address is set for server {0}", Settings.Server));
                return;
            }
            // The operation goes to the root path of host and port; its Action travels inside the
            // JSON body.
            var address = string.Format("http://{0}:{1}/", host, Port("NORVELIA_WEB_PORT", 11580));
            var content = new StringContent(Serialize(op), Encoding.UTF8, "application/json");
            // The continuation runs off the main thread, so blocking on .Result does not stall a
            // frame. The result is then marshalled back so handlers may use Unity objects.
            http.PostAsync(address, content).ContinueWith(task =>
            {
                bool success = false;
                string text;
                if (task.IsFaulted)
                {
                    text = task.Exception.GetBaseException().Message;
                }
                else
                {
                    text = task.Result.Content.ReadAsStringAsync().Result;
                    success = task.Result.IsSuccessStatusCode;
                    if (!success)
                    {
                        // A 404 with reason Not Found and body "missing" becomes "404 Not Found:
                        // missing".
                        text = string.Format("{0} {1}: {2}", (int)task.Result.StatusCode, task.Result.ReasonPhrase, text);
                    }
                }
                ThreadedDelegate.InvokeOnMainThread(() => responseHandler?.Invoke(success, text));
            });
        }

        #endregion

        #region Socket

        /// <summary>
        /// Opens the socket to the set server.
        /// </summary>
        public void Connect()
        {
            // Closing any earlier client first keeps one socket live; callbacks are set before
            // Connect so no early event is missed.
            this.Disconnect();
            this.client = new JsonTCPClient<SocketOpModel>();
            this.client.OnError = Debug.LogException;
            this.client.OnConnected = () =>
            {
                connected = true;
                global::Norvelia.Manager.Internal.ClientConnected();
            };
            this.client.OnDisconnected = () =>
            {
                connected = false;
                CurrentGroups.Clear();
                global::Norvelia.Manager.Internal.ClientDisconnected();
            };
            this.client.OnMessageRecieved = OnSocketOp;
            this.client.Connect(Hosts[Settings.Server], Port("NORVELIA_SOCKET_PORT", 11500));
        }

        public void Disconnect()
        {
            this.client?.Disconnect();
        }

        public static void SendSocketOp(SocketOpModel op)
        {
            instance.client.SendMessage(op);
        }

        /// <summary>
        /// Turns the server's group events into Groups events, keeping CurrentGroups.
        /// </summary>
        private static void OnSocketOp(SocketOpModel op)
        {
            // Action holds the SocketOpCodes number; the client-sent codes GroupCreate and
            // GroupLeave match no case and are ignored.
            switch ((SocketOpCodes)op.Action)
            {
                case SocketOpCodes.GroupQueued:
                    global::Norvelia.Groups.Internal.GroupQueued(op.Instance);
                    break;
                case SocketOpCodes.GroupJoined:
                    CurrentGroups[op.Instance] = Deserialize<GroupModel>(op.Data);
                    global::Norvelia.Groups.Internal.GroupJoined(op.Instance);
                    break;
                case SocketOpCodes.GroupClosed:
                    CurrentGroups.Remove(op.Instance);
                    global::Norvelia.Groups.Internal.GroupClosed(op.Instance);
                    break;
                case SocketOpCodes.GroupMemberEntered:
                    // Members are tracked only for a group already joined; the event is raised
                    // either way.
                    if (CurrentGroups.TryGetValue(op.Instance, out var entered))
                    {
                        entered.Members.Add(new GroupMemberModel { Id = op.UserId, Data = op.Data });
                    }
                    global::Norvelia.Groups.Internal.GroupMemberEntered(op.Instance, op.UserId);
                    break;
                case SocketOpCodes.GroupMemberExited:
                    if (CurrentGroups.TryGetValue(op.Instance, out var exited))
                    {
                        exited.Members.RemoveAll(member => member.Id == op.UserId);
                    }
                    global::Norvelia.Groups.Internal.GroupMemberExited(op.Instance, op.UserId);
                    break;
                case SocketOpCodes.GroupMessage:
                // Both kinds reach listeners the same way, and which one it was is not passed on.
                case SocketOpCodes.GroupBroadcast:
                    global::Norvelia.Groups.Internal.GroupMessageReceived(op.Instance, op.UserId, op.Data);
                    break;
            }
        }

        #endregion
    }
}
