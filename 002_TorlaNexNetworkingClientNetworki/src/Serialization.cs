/*
 * Delegate shapes for turning messages into byte arrays and bytes back.
 */
namespace TorlaNex.Networking.Client.Networking
{
	public delegate void Deserialize(byte[] bytes);
	public delegate byte[] Serialize<T>(T message);
}
