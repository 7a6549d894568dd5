namespace Shatter.Collision
{
    /// <summary>
    /// What kind of thing hit a chunk; sent over the network as one byte.
    /// </summary>
    [System.Flags]
    public enum ColliderType : byte
    {
        None = 0,
        Player = 1,
        Tornado = 2,
        CoinMagnet = 4,
        Rampaging = 8,
    }
}
