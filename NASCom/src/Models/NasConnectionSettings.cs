namespace NASCom.Models;

/// <summary>
/// The connection data of one NAS. The defaults are those of a profile that has never been saved.
/// </summary>
public sealed class NasConnectionSettings
{
    public string Server { get; set; } = "";
    public int Port { get; set; } = 5001;
    public bool UseHttps { get; set; } = true;
    public bool AcceptUntrustedCertificate { get; set; }
    public string Username { get; set; } = "";
    public string Password { get; set; } = "";
    public string DeviceId { get; set; } = "";
    public string SessionId { get; set; } = "";
    public string SynoToken { get; set; } = "";
    public string PreferredTransferMethod { get; set; } = "FileStation";
}
