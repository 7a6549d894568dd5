/// <summary>
/// A player in the game, local or remote.
/// </summary>
public class Player
{
}
