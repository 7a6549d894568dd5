/// <summary>
/// How far a plugin has got with starting.
/// </summary>
public enum InitalizeState
{
    NotStarted,
    Started,
    Initalized,
    Failed
}
