using System.Collections.Generic;

namespace Norvelia.Core.Shared.Models.Client
{
    /// <summary>
    /// What a client asks for when it joins or creates a group.
    /// </summary>
    public class JoinGroupModel
    {
        public string Name { get; set; }
        public int Type { get; set; }
        public string Region { get; set; }
        public int Capacity_Minimum { get; set; }
        public int Capacity_Maximum { get; set; }
        public string SharedData { get; set; }
        public string UserData { get; set; }
    }

    /// <summary>
    /// A group and its members, each with the data they joined with.
    /// </summary>
    public class GroupModel
    {
        public string Id { get; set; }
        public string SharedData { get; set; }
        public List<GroupMemberModel> Members { get; set; } = new List<GroupMemberModel>();
    }

    public class GroupMemberModel
    {
        public string Id { get; set; }
        public string Data { get; set; }
    }
}
