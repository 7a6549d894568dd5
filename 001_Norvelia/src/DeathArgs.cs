/// <summary>
/// What a player's death hands on.
/// </summary>
public class DeathArgs
{
}
