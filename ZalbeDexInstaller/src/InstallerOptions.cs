namespace ZalbeDex.Installer;

/// <summary>
/// What the wizard's pages chose; a quiet uninstall keeps the defaults.
/// </summary>
public sealed class InstallerOptions
{
    public string InstallPath { get; set; } = "";
    public string Language { get; set; } = Localization.DetectLanguage();
    public bool CreateDesktopShortcut { get; set; }
    public bool CreateStartMenuShortcut { get; set; }
    public bool StartAfterInstall { get; set; }
    public bool RemoveUserData { get; set; }
}

/// <summary>
/// One step of an install or uninstall: Percent from 0 to 100 and the step's localized text.
/// </summary>
public sealed record InstallerProgress(int Percent, string Status);
