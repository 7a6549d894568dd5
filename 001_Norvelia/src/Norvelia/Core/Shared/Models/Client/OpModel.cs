namespace Norvelia.Core.Shared.Models.Client
{
    /// <summary>
    /// A web operation: the action, who asks, and its data as text.
    /// </summary>
    public class OpModel
    {
        public string Action { get; set; }
        public string ApplicationId { get; set; }
        public string OrganizationId { get; set; }
        public string UserId { get; set; }
        public string Token { get; set; }
        public string Data { get; set; }
    }

    /// <summary>
    /// A socket operation; Instance names the group it is about.
    /// </summary>
    public class SocketOpModel
    {
        public int Action { get; set; }
        public string UserId { get; set; }
        public string Token { get; set; }
        public string ApplicationId { get; set; }
        public string Instance { get; set; }
        public string Data { get; set; }
    }

    /// <summary>
    /// Socket actions: the first four are sent by the client, the rest are the server's events.
    /// </summary>
    public enum SocketOpCodes
    {
        GroupCreate,
        GroupLeave,
        GroupMessage,
        GroupBroadcast,
        GroupQueued,
        GroupJoined,
        GroupClosed,
        GroupMemberEntered,
        GroupMemberExited
    }

    /// <summary>
    /// A stored container: its data is the JSON of what was saved.
    /// </summary>
    public class ContainerModel
    {
        public string Name { get; set; }
        public string UserId { get; set; }
        public int Version { get; set; }
        public string Data { get; set; }
    }
}
