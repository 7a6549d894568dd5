/// <summary>
/// A player in the game, local or remote.
/// </summary>
public class Player
{
    /// <summary>
    /// The player this device controls.
    /// </summary>
    public static Player Local;

    /// <summary>
    /// Seconds this player has been in the game.
    /// </summary>
    public float TimeInGame;
}
