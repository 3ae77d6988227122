using System.Diagnostics;
using System.IO;

namespace ZalbeDex.Installer;

/// <summary>
/// Installs NASCom from the payload beside the wizard, and uninstalls it again. Each step reports
/// its Localization text in the options' language.
/// </summary>
public sealed class InstallerEngine
{
    private const string ShortcutName = "NASCom.lnk";
    private readonly InstallerLogger _log = new();

    /// <summary>
    /// Throws with the language's PathInvalid text for an empty or relative path, or one with a
    /// character that no folder name may hold.
    /// </summary>
    public static void ValidateInstallPath(string path, string language)
    {
        if (string.IsNullOrWhiteSpace(path) || !Path.IsPathFullyQualified(path) ||
            path[Path.GetPathRoot(path)!.Length..].Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                .Any(part => part.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0))
        {
            throw new ArgumentException(Localization.Get(language, "PathInvalid"));
        }
    }

    /// <summary>
    /// Does not start NASCom: the finish page does, when the user leaves its box ticked.
    /// </summary>
    public Task InstallAsync(InstallerOptions options, IProgress<InstallerProgress>? progress) => Task.Run(() =>
    {
        Step(options, progress, 5, "ClosingApplication");
        CloseApplication();

        Step(options, progress, 20, "Installing");
        var bytes = CopyFiles(InstallerConfig.PayloadFolder, options.InstallPath, SearchOption.AllDirectories);

        Step(options, progress, 60, "InstallingUninstaller");
        // The wizard's own files sit at the top of its folder; the payload below is not copied.
        bytes += CopyFiles(AppContext.BaseDirectory, Path.GetDirectoryName(InstallerConfig.InstalledUninstallerPath(options.InstallPath))!, SearchOption.TopDirectoryOnly);

        Step(options, progress, 75, "CreatingShortcuts");
        var program = Path.Combine(options.InstallPath, "NASCom.exe");
        if (options.CreateDesktopShortcut) CreateShortcut(Path.Combine(DesktopFolder, ShortcutName), program, options.InstallPath);
        if (options.CreateStartMenuShortcut) CreateShortcut(Path.Combine(StartMenuFolder, ShortcutName), program, options.InstallPath);

        Step(options, progress, 90, "RegisteringApplication");
        RegistryService.WriteUninstallEntry(options.InstallPath, bytes, options.Language);

        Step(options, progress, 100, "InstallationComplete");
    });

    public Task UninstallAsync(InstallerOptions options, IProgress<InstallerProgress>? progress) => Task.Run(() =>
    {
        // Read before the registry entries go.
        var installPath = RegistryService.ReadInstallPath() ?? Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);

        Step(options, progress, 5, "ClosingApplication");
        CloseApplication();

        // NASCom runs no service and no scheduled task, so there are none to remove.
        Step(options, progress, 20, "RemovingSystemEntries");

        Step(options, progress, 35, "RemovingShortcuts");
        File.Delete(Path.Combine(DesktopFolder, ShortcutName));
        File.Delete(Path.Combine(StartMenuFolder, ShortcutName));

        Step(options, progress, 50, "RemovingRegistry");
        RegistryService.RemoveProductEntries(_log);

        if (options.RemoveUserData)
        {
            // The licence and connection profiles live under LocalApplicationData, the settings
            // under ApplicationData.
            Step(options, progress, 65, "RemovingUserData");
            foreach (var folder in new[] { Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolder.ApplicationData })
            {
                var data = Path.Combine(Environment.GetFolderPath(folder), "NASCom");
                if (Directory.Exists(data)) Directory.Delete(data, recursive: true);
            }
        }

        Step(options, progress, 80, "RemovingFiles");
        RemoveFiles(installPath);

        Step(options, progress, 100, "UninstallationComplete");
    });

    private static string DesktopFolder => Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

    private static string StartMenuFolder => Environment.GetFolderPath(Environment.SpecialFolder.Programs);

    private void Step(InstallerOptions options, IProgress<InstallerProgress>? progress, int percent, string key)
    {
        _log.Write($"{percent}% {key}");
        progress?.Report(new InstallerProgress(percent, Localization.Get(options.Language, key)));
    }

    /// <summary>
    /// Asks each running NASCom to close, and ends it when it has not closed within five seconds.
    /// </summary>
    private void CloseApplication()
    {
        foreach (var process in Process.GetProcessesByName("NASCom"))
        {
            using (process)
            {
                process.CloseMainWindow();
                if (!process.WaitForExit(5000)) process.Kill(entireProcessTree: true);
                _log.Write("Closed NASCom process " + process.Id);
            }
        }
    }

    /// <summary>
    /// Copies the files below source into target, replacing older ones, and returns their size.
    /// </summary>
    private static long CopyFiles(string source, string target, SearchOption depth)
    {
        long bytes = 0;
        foreach (var file in Directory.GetFiles(source, "*", depth))
        {
            var destination = Path.Combine(target, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
            File.Copy(file, destination, overwrite: true);
            bytes += new FileInfo(file).Length;
        }
        return bytes;
    }

    private static void CreateShortcut(string linkPath, string targetPath, string workingDirectory)
    {
        var shellType = Type.GetTypeFromProgID("WScript.Shell") ?? throw new InvalidOperationException("WScript.Shell is not available.");
        dynamic shell = Activator.CreateInstance(shellType)!;
        var shortcut = shell.CreateShortcut(linkPath);
        shortcut.TargetPath = targetPath;
        shortcut.WorkingDirectory = workingDirectory;
        shortcut.Save();
    }

    /// <summary>
    /// The running uninstaller cannot delete its own files. When it runs from the install folder,
    /// everything else goes now and the folder goes once the uninstaller has exited.
    /// </summary>
    private void RemoveFiles(string installPath)
    {
        if (!Directory.Exists(installPath)) return;
        var own = Path.GetDirectoryName(Environment.ProcessPath)!;
        if (!string.Equals(own, Path.TrimEndingDirectorySeparator(Path.GetFullPath(installPath)), StringComparison.OrdinalIgnoreCase))
        {
            Directory.Delete(installPath, recursive: true);
            return;
        }

        var running = Path.GetFileNameWithoutExtension(Environment.ProcessPath);
        foreach (var file in Directory.GetFiles(installPath, "*", SearchOption.AllDirectories)
                     .Where(file => !string.Equals(Path.GetFileNameWithoutExtension(file), running, StringComparison.OrdinalIgnoreCase)))
        {
            File.Delete(file);
        }
        _log.Write("Removing " + installPath + " after the uninstaller has exited");
        Process.Start(new ProcessStartInfo("powershell.exe",
            ["-NoProfile", "-Command", $"Wait-Process -Id {Environment.ProcessId} -ErrorAction SilentlyContinue; Remove-Item -LiteralPath '{installPath.Replace("'", "''")}' -Recurse -Force"])
        {
            CreateNoWindow = true,
            UseShellExecute = false
        });
    }
}
