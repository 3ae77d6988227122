using System.IO;

namespace ZalbeDex.Installer;

/// <summary>
/// Appends time-stamped lines to NASCom-Setup.log in the temp folder.
/// </summary>
public sealed class InstallerLogger
{
    public static readonly string LogPath = Path.Combine(Path.GetTempPath(), "NASCom-Setup.log");

    public void Write(string message) =>
        File.AppendAllText(LogPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}");
}
