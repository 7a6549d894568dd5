namespace Norvelia.Core.Client
{
    /// <summary>
    /// A stored login: the authentication method it signs in with.
    /// </summary>
    public interface IYou42Login
    {
        int Method { get; }
    }
}
