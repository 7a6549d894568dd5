/*
 * Names which IP versions a host can reach: none, IPv4, IPv6 or both.
 */
namespace TorlaNex.Networking.Client.Networking
{
	public enum IPv6SupportType
	{
		None, IPv4, IPv6, IPv4and6
	}
}
