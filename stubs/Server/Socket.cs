// Stand-in for the game's servers: the socket's groups. Each frame holds the JSON of a socket
// operation; what is not a group operation is echoed back to its sender.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Norvelia.StandIn.Server
{
    public partial class StandInServer
    {
        private enum SocketOpCodes
        {
            GroupCreate, GroupLeave, GroupMessage, GroupBroadcast, GroupQueued, GroupJoined, GroupClosed, GroupMemberEntered, GroupMemberExited
        }

        private class Member
        {
            public Connection Connection;
            public string Id;
            public string Data;
        }

        private class Group
        {
            public string Id;
            public string Name;
            public int Type;
            public int Minimum;
            public int Maximum;
            public string SharedData;
            public List<Member> Members = new List<Member>();

            public string Json => JsonConvert.SerializeObject(new { this.Id, this.SharedData, Members = this.Members.Select(m => new { m.Id, m.Data }) });
        }

        private readonly List<Group> groups = new List<Group>();

        private void OnFrame(Connection connection, byte[] body)
        {
            JObject op = null;
            try
            {
                op = JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(body));
            }
            catch (JsonException)
            {
            }
            var action = op?["Action"]?.Type == JTokenType.Integer ? (SocketOpCodes)(int)op["Action"] : (SocketOpCodes)(-1);
            var user = action >= SocketOpCodes.GroupCreate && action <= SocketOpCodes.GroupBroadcast ? this.SocketUser((string)op["UserId"], (string)op["Token"]) : null;
            if (user == null)
            {
                connection.Send(body);
                return;
            }
            lock (this.groups)
            {
                var group = this.groups.FirstOrDefault(g => g.Id == (string)op["Instance"] && g.Members.Any(m => m.Id == user));
                switch (action)
                {
                    case SocketOpCodes.GroupCreate:
                        this.Join(connection, user, JObject.Parse((string)op["Data"]));
                        break;
                    case SocketOpCodes.GroupLeave:
                        if (group != null)
                        {
                            this.Leave(group, group.Members.First(m => m.Id == user));
                        }
                        break;
                    case SocketOpCodes.GroupMessage:
                    case SocketOpCodes.GroupBroadcast:
                        foreach (var member in group?.Members.ToArray() ?? new Member[0])
                        {
                            if (member.Id != user || action == SocketOpCodes.GroupBroadcast)
                            {
                                Send(member.Connection, action, group.Id, user, (string)op["Data"]);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Puts the user in an open group of that name and type, or a new one. Below its minimum
        /// the group is queued; at the minimum every member is told it joined, after that only the
        /// newcomer, while the others hear that a member entered.
        /// </summary>
        private void Join(Connection connection, string user, JObject request)
        {
            string name = (string)request["Name"];
            int type = (int?)request["Type"] ?? 0;
            var group = this.groups.FirstOrDefault(g => g.Name == name && g.Type == type && g.Members.Count < g.Maximum && g.Members.All(m => m.Id != user));
            if (group == null)
            {
                group = new Group
                {
                    Id = Guid.NewGuid().ToString("N"),
                    Name = name,
                    Type = type,
                    Minimum = Math.Max(1, (int?)request["Capacity_Minimum"] ?? 1),
                    Maximum = Math.Max(1, (int?)request["Capacity_Maximum"] ?? 1),
                    SharedData = (string)request["SharedData"]
                };
                this.groups.Add(group);
            }
            var joiner = new Member { Connection = connection, Id = user, Data = (string)request["UserData"] };
            group.Members.Add(joiner);
            foreach (var member in group.Members)
            {
                if (group.Members.Count < group.Minimum)
                {
                    Send(member.Connection, member == joiner ? SocketOpCodes.GroupQueued : SocketOpCodes.GroupMemberEntered, group.Id, user, joiner.Data);
                }
                else if (group.Members.Count == group.Minimum || member == joiner)
                {
                    Send(member.Connection, SocketOpCodes.GroupJoined, group.Id, member.Id, group.Json);
                }
                else
                {
                    Send(member.Connection, SocketOpCodes.GroupMemberEntered, group.Id, user, joiner.Data);
                }
            }
        }

        /// <summary>
        /// The leaver's group closes for it; the others hear that a member exited. An empty group
        /// is gone.
        /// </summary>
        private void Leave(Group group, Member leaver)
        {
            group.Members.Remove(leaver);
            Send(leaver.Connection, SocketOpCodes.GroupClosed, group.Id, leaver.Id, "");
            foreach (var member in group.Members)
            {
                Send(member.Connection, SocketOpCodes.GroupMemberExited, group.Id, leaver.Id, "");
            }
            if (group.Members.Count == 0)
            {
                this.groups.Remove(group);
            }
        }

        private void OnClosed(Connection connection)
        {
            lock (this.groups)
            {
                foreach (var group in this.groups.ToArray())
                {
                    foreach (var member in group.Members.Where(m => m.Connection == connection).ToArray())
                    {
                        this.Leave(group, member);
                    }
                }
            }
        }

        private static void Send(Connection connection, SocketOpCodes action, string group, string user, string data)
        {
            connection.Send(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { Action = (int)action, UserId = user, Instance = group, Data = data })));
        }
    }
}
