/*
 * Bundles the display strings of a connection dialog, including field labels, status messages and
 * a one-time-password prompt, into one immutable value.
 */
namespace NASCom.Services
{
    /// <summary>
    /// Positional record: callers passing arguments by position must keep this exact order, and two
    /// instances are equal only when every string matches.
    /// </summary>
    public sealed record ConnectionTexts(string WindowTitle, string Heading, string Subtitle, string Server, string Address,
        string Certificate, string Credentials, string Username, string Password, string Save, string Hint, string Cancel,
        string Connect, string InvalidPort, string Required, string Checking, string SavedSession, string Success,
        string NoShares, string CertificateHint, string Details, string FailureTitle, string OtpRequired,
        string OtpTitle, string OtpHeading, string OtpDescription, string Confirm);
}
