using System.Collections.Generic;

namespace Norvelia.Core.Shared.Models.Client
{
    /// <summary>
    /// A signed-in account as the server answers it on create and login.
    /// </summary>
    public class SessionModel
    {
        public string Id { get; set; }
        public string SessionToken { get; set; }
        public List<int> Bindings { get; set; } = new List<int>();
        public int AuthenticationMethod { get; set; }
        public bool IsNewAccount { get; set; }
    }

    /// <summary>
    /// The credentials of one authentication method.
    /// </summary>
    public class AuthenticationModel
    {
        public string Id { get; set; }
        public string Token { get; set; }
        public int Method { get; set; }
        public int Platform { get; set; }
        public float Latitude { get; set; }
        public float Longitude { get; set; }
    }

    public class CreateUserModel
    {
        public AuthenticationModel AuthenticationInfo { get; set; }
    }
}
