namespace Norvelia.Core.Shared.Models
{
    /// <summary>
    /// How an account signs in; sent and stored as its number.
    /// </summary>
    public enum AuthenticationMethods
    {
        Device,
        Custom,
        Email,
        Facebook,
        GAMECENTER,
        Anonymous
    }

    /// <summary>
    /// What a player's report is about; sent as its number.
    /// </summary>
    public enum ReportType
    {
        Bug,
        Feedback
    }
}
