// Stand-in for the game's servers: the web operations (HTTP POST of an OpModel). Everything is
// kept in memory while the server runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Norvelia.StandIn.Server
{
    public partial class StandInServer
    {
        /// <summary>
        /// An answer with its HTTP status; the client modules look for the number in failures.
        /// </summary>
        private class Reply : Exception
        {
            public Reply(HttpStatusCode status, string body = "") : base(body)
            {
                this.Status = status;
            }

            public HttpStatusCode Status { get; }
        }

        private class User
        {
            public string Id;
            /// <summary>
            /// Method number to the id and token it signs in with.
            /// </summary>
            public Dictionary<int, (string Id, string Token)> Bindings = new Dictionary<int, (string, string)>();
        }

        private class Container
        {
            public int Version;
            public string Data;
        }

        private const int EmailMethod = 2;

        private HttpListener web;
        private readonly object store = new object();
        private readonly Dictionary<string, User> users = new Dictionary<string, User>();
        private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
        private readonly Dictionary<(string App, string User, string Name), Container> containers = new Dictionary<(string, string, string), Container>();
        private readonly JObject seed = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));

        /// <summary>
        /// Reports as they were sent.
        /// </summary>
        public List<string> Reports { get; } = new List<string>();

        private void StartWeb(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            this.WebPort = port;
            foreach (var app in (JObject)this.seed["Metadata"])
            {
                foreach (var container in (JObject)app.Value)
                {
                    this.containers[(app.Key, "0", container.Key)] = new Container { Version = 1, Data = container.Value.ToString(Formatting.None) };
                }
            }
            this.web = new HttpListener();
            this.web.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            this.web.Start();
            Task.Run(this.WebLoop);
        }

        private void StopWeb()
        {
            this.web?.Close();
        }

        private async Task WebLoop()
        {
            while (this.web.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await this.web.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                var status = HttpStatusCode.OK;
                string body;
                try
                {
                    var text = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    if (context.Request.Url.AbsolutePath == "/json.gp")
                    {
                        body = this.Locate(context.Request.Url.Query.TrimStart('?'), context.Request.RemoteEndPoint.Address.ToString());
                    }
                    else
                    {
                        var op = JsonConvert.DeserializeObject<JObject>(text) ?? throw new Reply(HttpStatusCode.BadRequest, "no operation");
                        lock (this.store)
                        {
                            body = this.Answer(op);
                        }
                    }
                }
                catch (Reply reply)
                {
                    status = reply.Status;
                    body = reply.Message;
                }
                catch (JsonException e)
                {
                    status = HttpStatusCode.BadRequest;
                    body = e.Message;
                }
                context.Response.StatusCode = (int)status;
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private string Answer(JObject op)
        {
            string app = (string)op["ApplicationId"] ?? "";
            string data = (string)op["Data"] ?? "";
            switch ((string)op["Action"])
            {
                case "User_Create":
                    return this.CreateUser(Parse(data)["AuthenticationInfo"] as JObject ?? throw new Reply(HttpStatusCode.BadRequest, "no authentication info"));
                case "User_Login":
                    return this.Login(Parse(data));
                case "User_Bind":
                    return this.Bind(this.SessionUser(op), Parse(data));
                case "User_Unbind":
                    var user = this.SessionUser(op);
                    if (!user.Bindings.Remove((int)Parse(data)["Method"]))
                    {
                        throw new Reply(HttpStatusCode.NotFound, "not bound");
                    }
                    return "";
                case "User_Logout":
                    this.SessionUser(op);
                    this.sessions.Remove((string)op["Token"]);
                    return "";
                case "Container_Get_Version":
                    this.SessionUser(op);
                    var model = Parse(data);
                    return this.Version(app, (string)model["UserId"], (string)model["Name"]).ToString();
                case "Container_Get_Versions":
                    this.SessionUser(op);
                    var list = JsonConvert.DeserializeObject<List<JObject>>(data);
                    foreach (var item in list)
                    {
                        item["Version"] = this.Version(app, (string)item["UserId"], (string)item["Name"]);
                    }
                    return JsonConvert.SerializeObject(list);
                case "Container_Load":
                    this.SessionUser(op);
                    var load = Parse(data);
                    return this.containers.TryGetValue((app, (string)load["UserId"], (string)load["Name"]), out var found) ? found.Data : throw new Reply(HttpStatusCode.NotFound, "no such container");
                case "Container_Save":
                    var owner = this.SessionUser(op);
                    var save = Parse(data);
                    var key = (app, owner.Id, (string)save["Name"]);
                    this.containers[key] = new Container { Version = Math.Max(this.Version(app, owner.Id, (string)save["Name"]), 0) + 1, Data = (string)save["Data"] };
                    return "";
                case "Container_Delete":
                    return this.containers.Remove((app, this.SessionUser(op).Id, data)) ? "" : throw new Reply(HttpStatusCode.NotFound, "no such container");
                case "Localization_Get_App_Languages":
                    return new JArray(((JObject)this.seed["Strings"]).Properties().Select(language => new JObject { ["Id"] = int.Parse(language.Name) })).ToString(Formatting.None);
                case "Localization_Get_App_Strings":
                    this.SessionUser(op);
                    var strings = this.seed["Strings"][(string)Parse(data)["LanguageId"]] ?? throw new Reply(HttpStatusCode.NotFound, "no such language");
                    return new JObject { ["Strings"] = strings }.ToString(Formatting.None);
                case "Report_Submit":
                    this.SessionUser(op);
                    this.Reports.Add(data);
                    return "";
                case "Transaction_Validate":
                    throw new Reply(HttpStatusCode.PaymentRequired, "the purchase is not paid");
                default:
                    throw new Reply(HttpStatusCode.BadRequest, "unknown action");
            }
        }

        private static JObject Parse(string data)
        {
            return JsonConvert.DeserializeObject<JObject>(data) ?? throw new Reply(HttpStatusCode.BadRequest, "no data");
        }

        private int Version(string app, string user, string name)
        {
            return this.containers.TryGetValue((app, user ?? "", name ?? ""), out var container) ? container.Version : -1;
        }

        private User SessionUser(JObject op)
        {
            var token = (string)op["Token"] ?? "";
            if (this.sessions.TryGetValue(token, out var id) && id == (string)op["UserId"])
            {
                return this.users[id];
            }
            throw new Reply(HttpStatusCode.Unauthorized, "no such session");
        }

        private User FindUser(int method, string id)
        {
            return this.users.Values.FirstOrDefault(u => u.Bindings.TryGetValue(method, out var binding) && binding.Id == id);
        }

        /// <summary>
        /// The region lookup: the country of the address asked about (the query, else the asker's),
        /// from the seed's table of regions; an address the table does not hold is not found.
        /// </summary>
        private string Locate(string query, string asker)
        {
            var address = this.Regions[query] != null ? query : asker;
            var answer = new JObject { ["geoplugin_request"] = address, ["geoplugin_status"] = 404 };
            if (this.Regions[address] is JObject region)
            {
                answer["geoplugin_status"] = 200;
                answer.Merge(region);
            }
            return answer.ToString(Formatting.None);
        }

        /// <summary>
        /// The region lookup's table: an address and its geoplugin_countryCode and geoplugin_inEU.
        /// </summary>
        public JObject Regions => (JObject)this.seed["Regions"];

        private static void RequireUsableId(int method, string id)
        {
            if (string.IsNullOrEmpty(id) || (method == EmailMethod && !id.Contains('@')))
            {
                throw new Reply(HttpStatusCode.BadRequest, "no usable id");
            }
        }

        private string CreateUser(JObject info)
        {
            int method = (int)info["Method"];
            string id = (string)info["Id"];
            RequireUsableId(method, id);
            if (this.FindUser(method, id) != null)
            {
                throw new Reply(HttpStatusCode.ExpectationFailed, "the account exists");
            }
            var user = new User { Id = Guid.NewGuid().ToString("N") };
            user.Bindings[method] = (id, (string)info["Token"]);
            this.users[user.Id] = user;
            return this.NewSession(user, method, true);
        }

        /// <summary>
        /// An unknown account is 417; a wrong email password is 401.
        /// </summary>
        private string Login(JObject info)
        {
            int method = (int)info["Method"];
            var user = this.FindUser(method, (string)info["Id"]) ?? throw new Reply(HttpStatusCode.ExpectationFailed, "no such account");
            if (method == EmailMethod && user.Bindings[method].Token != (string)info["Token"])
            {
                throw new Reply(HttpStatusCode.Unauthorized, "wrong password");
            }
            return this.NewSession(user, method, false);
        }

        private string Bind(User user, JObject info)
        {
            int method = (int)info["Method"];
            RequireUsableId(method, (string)info["Id"]);
            if (user.Bindings.ContainsKey(method) || this.FindUser(method, (string)info["Id"]) != null)
            {
                throw new Reply(HttpStatusCode.ExpectationFailed, "the binding exists");
            }
            user.Bindings[method] = ((string)info["Id"], (string)info["Token"]);
            return "";
        }

        private string NewSession(User user, int method, bool isNew)
        {
            var token = Guid.NewGuid().ToString("N");
            this.sessions[token] = user.Id;
            return JsonConvert.SerializeObject(new
            {
                Id = user.Id,
                SessionToken = token,
                Bindings = user.Bindings.Keys.ToList(),
                AuthenticationMethod = method,
                IsNewAccount = isNew
            });
        }

        /// <summary>
        /// The user a socket operation's session belongs to, or null.
        /// </summary>
        private string SocketUser(string userId, string token)
        {
            lock (this.store)
            {
                return token != null && this.sessions.TryGetValue(token, out var id) && id == userId ? id : null;
            }
        }
    }
}
