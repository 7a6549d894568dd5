/// <summary>
/// Three game modes, Single, Arena and Timed, valued 0 to 2 in order.
/// </summary>
public enum GameMode {
    Single,
    Arena,
    Timed
}
