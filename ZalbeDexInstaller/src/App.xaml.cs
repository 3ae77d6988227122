using System.Windows;

namespace ZalbeDex.Installer;

public partial class App : Application
{
    /// <summary>
    /// "/uninstall /quiet" uninstalls with no window and exits with 0, or 1 on failure; any other
    /// command line opens the wizard, in uninstall mode for "/uninstall".
    /// </summary>
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        var arguments = InstallerArguments.Parse(e.Args);
        if (!arguments.Uninstall || !arguments.Quiet)
        {
            new MainWindow(arguments).Show();
            return;
        }

        try
        {
            await new InstallerEngine().UninstallAsync(new InstallerOptions(), null);
            Shutdown(0);
        }
        catch (Exception ex)
        {
            new InstallerLogger().Write("Quiet uninstall failed: " + ex);
            Shutdown(1);
        }
    }
}
