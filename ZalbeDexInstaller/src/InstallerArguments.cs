namespace ZalbeDex.Installer;

/// <summary>
/// The wizard's command line, as RegistryService writes it into UninstallString ("/uninstall")
/// and QuietUninstallString ("/uninstall /quiet"). Switches are matched ignoring case.
/// </summary>
public sealed record InstallerArguments(bool Uninstall, bool Quiet)
{
    public static InstallerArguments Parse(IEnumerable<string> args) =>
        new(args.Contains("/uninstall", StringComparer.OrdinalIgnoreCase), args.Contains("/quiet", StringComparer.OrdinalIgnoreCase));
}
