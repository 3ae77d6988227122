/*
 * Lists ready mapped network drives as display strings, recovers a drive root from such a string,
 * opens a temporary authenticated connection to a share's server root through the Windows
 * networking API, and checks that a share path exists and can be listed. GetDrivePath expects the
 * "X:\" prefix that GetMappedNetworkDrives produces. When no username is given, Connect does
 * nothing and VerifyAccess relies on whatever access already exists.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace NASCom.Services;

public static class NetworkShareConnector
{
    /// <summary>
    /// Each entry looks like "Z:\  (Backup)": the drive name with its trailing backslash, two
    /// spaces, then the volume label.
    /// </summary>
    public static IReadOnlyList<string> GetMappedNetworkDrives() =>
        DriveInfo.GetDrives()
            .Where(drive => drive.DriveType == DriveType.Network && drive.IsReady)
            .Select(drive => $"{drive.Name}  ({drive.VolumeLabel})")
            .ToList();

    public static string GetDrivePath(string displayValue)
    {
        if (
            string.IsNullOrWhiteSpace(displayValue)
            || displayValue.Length < 3
            || !char.IsLetter(displayValue[0])
            || displayValue[1] != ':'
            || displayValue[2] != '\\'
        )
        {
            throw new ArgumentException("Das ausgewählte Netzlaufwerk ist ungültig.", nameof(displayValue));
        }

        // For "Z:\  (Backup)" this returns "Z:\", dropping the label suffix.
        return displayValue[..3];
    }

    public static void Connect(string sharePath, string username, string password)
    {
        if (string.IsNullOrWhiteSpace(username))
        {
            // A blank username skips the connection, so access runs under the current session's
            // credentials.
            return;
        }

        var netResource = new NetResource
        {
            Scope = 0,
            Type = ResourceTypeDisk,
            DisplayType = 0,
            Usage = 0,
            RemoteName = GetShareRoot(sharePath)
        };

        var result = WNetAddConnection2(netResource, password, username, ConnectTemporary);
        switch (result)
        {
            case 0:
            // Zero and 1219 both count as success; any other result becomes a Win32Exception
            // carrying that code.
            case 1219:
                return;
            default:
                throw new Win32Exception(result, "Die Anmeldung an der NAS-Freigabe ist fehlgeschlagen.");
        }
    }

    public static void VerifyAccess(string sharePath)
    {
        if (!Directory.Exists(sharePath))
        {
            throw new DirectoryNotFoundException("Die NAS-Freigabe wurde nicht gefunden oder ist nicht erreichbar.");
        }

        try
        {
            // Directory.Exists does not surface permission errors, so reading at most one entry
            // forces the share to actually be listed.
            Directory.EnumerateFileSystemEntries(sharePath).Take(1).ToArray();
        }
        catch (Exception exception) when (exception is UnauthorizedAccessException or IOException)
        {
            throw new IOException("Die NAS-Freigabe ist erreichbar, aber der Zugriff wurde verweigert.", exception);
        }
    }

    [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
    private static extern int WNetAddConnection2(NetResource netResource, string password, string username, int flags);

    private static string GetShareRoot(string path)
    {
        var parts = path.TrimEnd('\\').Split('\\', StringSplitOptions.RemoveEmptyEntries);
        // "\\nas\share\sub\" trims to "\\nas\share\sub", splits into nas, share, sub and yields
        // "\\nas\share"; with fewer than two parts the path is returned unchanged.
        return parts.Length >= 2 ? $@"\\{parts[0]}\{parts[1]}" : path;
    }

    private const int ResourceTypeDisk = 0x00000001;
    /// <summary>
    /// Passed as the flags argument; zero sets no option bits.
    /// </summary>
    private const int ConnectTemporary = 0;

    /// <summary>
    /// Field order must match the native NETRESOURCE layout for marshalling; LocalName stays null
    /// so no drive letter is assigned.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private sealed class NetResource
    {
        public int Scope;
        public int Type;
        public int DisplayType;
        public int Usage;
        public string? LocalName;
        public string? RemoteName;
        public string? Comment;
        public string? Provider;
    }
}
