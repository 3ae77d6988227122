using System.Windows;
using NASCom.Services;

namespace NASCom;

public partial class App : Application
{
    /// <summary>
    /// The licence dialog comes before the main window, so the application shuts down on its own
    /// only once the main window exists; until then, closing the dialog would end it.
    /// </summary>
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        LocalizationService.SetLanguage(LocalizationService.CurrentLanguage, false);

        if (!LicenseProfileStore.HasUsableActivation(LicenseProfileStore.Load()) && new LicenseWindow().ShowDialog() != true)
        {
            Shutdown();
            return;
        }

        MainWindow = new MainWindow();
        ShutdownMode = ShutdownMode.OnMainWindowClose;
        MainWindow.Show();
    }
}
