using System.IO;

namespace ZalbeDex.Installer;

/// <summary>
/// The fixed names of what the wizard installs and removes. The association and auto-run lists
/// hold only NASCom's own names, so an uninstall never touches another program's entries.
/// </summary>
public static class InstallerConfig
{
    public const string UninstallRegistrySubKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\NASCom";

    /// <summary>
    /// NASCom registers no file type of its own.
    /// </summary>
    public static readonly string[] FileAssociations = [];

    public static readonly string[] ProtocolAssociations = ["nascom"];

    public static readonly string[] AutoRunValueNames = ["NASCom"];

    /// <summary>
    /// NASCom's build output, which the build copies beside the wizard.
    /// </summary>
    public static string PayloadFolder => Path.Combine(AppContext.BaseDirectory, "payload");

    /// <summary>
    /// The wizard copies itself into the install folder, where it serves as the uninstaller.
    /// </summary>
    public static string InstalledUninstallerPath(string installPath) => Path.Combine(installPath, "ZalbeDexInstaller.exe");
}
