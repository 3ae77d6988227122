/*
 * Runs an installer wizard for the product. When the arguments request an uninstall, it shows a
 * single uninstall page instead. Either path fills a shared options object and passes it to the
 * engine, which reports progress back through a Progress callback. The current page index decides
 * which of the six install pages is visible, and UpdateNavigation rebuilds the button labels and
 * states after each change. Texts are reapplied whenever the language changes. A static registry
 * helper writes the uninstall entry, reads a previous install location back to prefill the path,
 * and removes entries on uninstall, logging failures instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace ZalbeDex.Installer;

public partial class MainWindow : Window
{
    /// <summary>
    /// Supplies the uninstall flag, which switches the window between wizard mode and uninstall
    /// mode for its whole lifetime.
    /// </summary>
    private readonly InstallerArguments _arguments;
    private readonly InstallerEngine _engine = new();
    private readonly InstallerOptions _options = new();
    private readonly FrameworkElement[] _installPages;
    /// <summary>
    /// Position in _installPages: 0 welcome, 1 license, 2 destination, 3 options, 4 progress, 5
    /// finish.
    /// </summary>
    private int _pageIndex;
    /// <summary>
    /// Detected when the field is initialized, before the constructor runs, and possibly replaced
    /// when LanguageBox selection changes.
    /// </summary>
    private string _language = Localization.DetectLanguage();
    /// <summary>
    /// Set only after the engine finishes without throwing. From then on Next closes the window,
    /// and Cancel stays hidden.
    /// </summary>
    private bool _operationSucceeded;

    public MainWindow(InstallerArguments arguments)
    {
        _arguments = arguments;
        InitializeComponent();
        // Must follow InitializeComponent so the named pages exist. The order must match the
        // indices hard-coded in UpdateNavigation, Next_Click and RunOperationAsync.
        _installPages = [WelcomePage, LicensePage, DestinationPage, OptionsPage, ProgressPage, FinishPage];

        HeaderVersion.Text = "v1.2.0";
        // Prefills the location of an earlier install, so an update targets the same folder, and
        // falls back to a default path when neither hive has one.
        InstallPathBox.Text = RegistryService.ReadInstallPath() ?? @"C:\Program Files\ZalbeDex IT\NASCom";
        DesktopCheck.IsChecked = true;
        StartMenuCheck.IsChecked = true;
        LaunchCheck.IsChecked = true;

        LanguageBox.ItemsSource = Localization.SupportedLanguages;
        SelectLanguage(_language);

        // In uninstall mode ShowInstallPage is never called, so _pageIndex stays 0 and goes
        // unused.
        if (_arguments.Uninstall)
        {
            foreach (var page in _installPages) page.Visibility = Visibility.Collapsed;
            UninstallPage.Visibility = Visibility.Visible;
        }
        else
        {
            ShowInstallPage(0);
        }

        // Called explicitly because LanguageChanged only applies texts once IsInitialized is true.
        ApplyTexts();
    }

    private void SelectLanguage(string language)
    {
        LanguageBox.SelectedValue = language;
        // A language missing from SupportedLanguages leaves nothing selected (index -1), so
        // English is chosen instead.
        if (LanguageBox.SelectedIndex < 0) LanguageBox.SelectedValue = "en";
    }

    private string T(string key) => Localization.Get(_language, key);

    /// <summary>
    /// Sets every localized string, then refreshes navigation because the button labels are
    /// localized too.
    /// </summary>
    private void ApplyTexts()
    {
        Title = _arguments.Uninstall
            ? T("Uninstall") + " NASCom"
            : "NASCom Setup";
        WelcomeTitle.Text = T("Welcome") + " – NASCom";
        WelcomeDescription.Text = T("WelcomeDescription");
        WelcomeProduct.Text = "NASCom 1.2.0";
        WelcomePublisher.Text = "ZalbeDex IT · https://zalbedex.example";
        LicenseTitle.Text = T("License");
        AcceptEulaCheck.Content = T("Accept");
        EulaText.Text = Localization.LoadEula(_language);
        DestinationTitle.Text = T("Destination");
        DestinationDescription.Text = T("DestinationDescription");
        PathHint.Text = T("PathHint");
        OptionsTitle.Text = T("Options");
        DesktopCheck.Content = T("Desktop");
        StartMenuCheck.Content = T("StartMenu");
        LaunchCheck.Content = T("Launch");
        UpdateHint.Text = T("UpdateHint");
        ProgressTitle.Text = _arguments.Uninstall ? T("Uninstall") : T("Installing");
        FinishTitle.Text = T("Finished");
        FinishLaunchCheck.Content = T("Launch");
        UninstallTitle.Text = T("UninstallTitle");
        UninstallDescription.Text = T("UninstallText");
        RemoveDataCheck.Content = T("RemoveData");
        BackButton.Content = T("Back");
        CancelButton.Content = T("Cancel");
        UpdateNavigation();
    }

    private void LanguageChanged(object sender, SelectionChangedEventArgs e)
    {
        // A cleared selection yields no string and is ignored, keeping the previous language.
        if (LanguageBox.SelectedValue is not string language) return;
        _language = language;
        // Copied into the options so the language reaches the engine along with the other
        // settings.
        _options.Language = language;
        if (IsInitialized) ApplyTexts();
    }

    private void ShowInstallPage(int index)
    {
        // Keeps the index in range, so ShowInstallPage(-1) shows page 0 and ShowInstallPage(9)
        // shows page 5.
        _pageIndex = Math.Clamp(index, 0, _installPages.Length - 1);
        for (var i = 0; i < _installPages.Length; i++)
            _installPages[i].Visibility = i == _pageIndex ? Visibility.Visible : Visibility.Collapsed;
        // Keeps the install pages and the uninstall page mutually exclusive, also when recovering
        // from a failed operation.
        UninstallPage.Visibility = Visibility.Collapsed;
        UpdateNavigation();
    }

    private void UpdateNavigation()
    {
        // Buttons are not touched until the window is initialized.
        if (!IsInitialized) return;
        // Back is hidden on the welcome page, the progress and finish pages (index 4 and up), and
        // throughout uninstall mode.
        BackButton.Visibility = _arguments.Uninstall || _pageIndex == 0 || _pageIndex >= 4 ? Visibility.Collapsed : Visibility.Visible;
        CancelButton.Visibility = _operationSucceeded ? Visibility.Collapsed : Visibility.Visible;
        // Next reads Install on the options page because clicking it there starts the
        // installation.
        if (_arguments.Uninstall) NextButton.Content = T("Uninstall");
        else if (_pageIndex == 3) NextButton.Content = T("Install");
        else if (_pageIndex == 5) NextButton.Content = T("Finish");
        else NextButton.Content = T("Next");
        // Only the license page can disable Next, and only until the EULA box is ticked.
        NextButton.IsEnabled = _arguments.Uninstall || _pageIndex != 1 || AcceptEulaCheck.IsChecked == true;
    }

    /// <summary>
    /// Wired to both checking and unchecking, so Next follows the box either way.
    /// </summary>
    private void AcceptEulaChanged(object sender, RoutedEventArgs e) => UpdateNavigation();

    private void Browse_Click(object sender, RoutedEventArgs e)
    {
        // Opens in the current path when that folder exists, otherwise in Program Files.
        var dialog = new Microsoft.Win32.OpenFolderDialog
        {
            Title = T("ChooseFolder"),
            InitialDirectory = Directory.Exists(InstallPathBox.Text) ? InstallPathBox.Text : Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
        };
        if (dialog.ShowDialog(this) == true) InstallPathBox.Text = dialog.FolderName;
    }

    /// <summary>
    /// Index 0 is clamped, although Back is hidden there anyway.
    /// </summary>
    private void Back_Click(object sender, RoutedEventArgs e) => ShowInstallPage(_pageIndex - 1);

    /// <summary>
    /// Async void event handler; RunOperationAsync catches engine failures itself and shows them in
    /// a message box.
    /// </summary>
    private async void Next_Click(object sender, RoutedEventArgs e)
    {
        if (_operationSucceeded)
        {
            // After an uninstall, Next only closes the window; the launch check applies to
            // installs.
            if (!_arguments.Uninstall && FinishLaunchCheck.IsChecked == true) LaunchInstalledApplication();
            Close();
            return;
        }

        if (_arguments.Uninstall)
        {
            // The checkbox is read at click time, just before the engine runs.
            _options.RemoveUserData = RemoveDataCheck.IsChecked == true;
            await RunOperationAsync(uninstall: true);
            return;
        }

        // On the destination page a path that fails validation raises an exception; its message is
        // shown and the page does not advance.
        if (_pageIndex == 2)
        {
            try { InstallerEngine.ValidateInstallPath(InstallPathBox.Text, _language); }
            catch (Exception ex) { MessageBox.Show(ex.Message, T("Error"), MessageBoxButton.OK, MessageBoxImage.Warning); return; }
        }

        // The options page copies all UI choices into the options and starts installing. It
        // returns because RunOperationAsync does its own page switching.
        if (_pageIndex == 3)
        {
            _options.InstallPath = InstallPathBox.Text;
            _options.CreateDesktopShortcut = DesktopCheck.IsChecked == true;
            _options.CreateStartMenuShortcut = StartMenuCheck.IsChecked == true;
            _options.StartAfterInstall = LaunchCheck.IsChecked == true;
            await RunOperationAsync(uninstall: false);
            return;
        }

        ShowInstallPage(_pageIndex + 1);
    }

    private async Task RunOperationAsync(bool uninstall)
    {
        // Length - 2 is the progress page, the second-to-last entry in _installPages. The page is
        // shown before SetBusy, since ShowInstallPage enables Next again.
        if (!uninstall) ShowInstallPage(_installPages.Length - 2);
        else { UninstallPage.Visibility = Visibility.Collapsed; ProgressPage.Visibility = Visibility.Visible; }
        // Disables every control, including the language box, while the engine runs.
        SetBusy(true);
        // Progress captures the UI synchronization context when created here, so the callback runs
        // on the UI thread and can set controls directly.
        var progress = new Progress<InstallerProgress>(value =>
        {
            InstallProgress.Value = value.Percent;
            // For example, a Percent of 42 displays as "42%".
            ProgressPercent.Text = value.Percent + "%";
            ProgressStatus.Text = value.Status;
        });
        try
        {
            if (uninstall) await _engine.UninstallAsync(_options, progress);
            else await _engine.InstallAsync(_options, progress);
            _operationSucceeded = true;
            FinishText.Text = uninstall ? T("SuccessUninstall") : T("SuccessInstall");
            // The finish page's launch box mirrors the option chosen earlier and is hidden after
            // an uninstall.
            FinishLaunchCheck.IsChecked = !uninstall && _options.StartAfterInstall;
            FinishLaunchCheck.Visibility = uninstall ? Visibility.Collapsed : Visibility.Visible;
            // Pages are switched directly rather than through ShowInstallPage, so this also works
            // in uninstall mode.
            ProgressPage.Visibility = Visibility.Collapsed;
            FinishPage.Visibility = Visibility.Visible;
            NextButton.Content = T("Finish");
            CancelButton.Visibility = Visibility.Collapsed;
            BackButton.Visibility = Visibility.Collapsed;
            // SetBusy(true) is not undone on success, so only Next is re-enabled; Back and Cancel
            // stay disabled and hidden.
            NextButton.IsEnabled = true;
        }
        catch (Exception ex)
        {
            MessageBox.Show(T("Error") + "\n\n" + ex.Message, T("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            SetBusy(false);
            // Returns to the uninstall page or to the options page, so the user can change
            // settings and retry.
            if (uninstall) { ProgressPage.Visibility = Visibility.Collapsed; UninstallPage.Visibility = Visibility.Visible; }
            else ShowInstallPage(3);
        }
    }

    private void SetBusy(bool busy)
    {
        NextButton.IsEnabled = !busy;
        BackButton.IsEnabled = !busy;
        CancelButton.IsEnabled = !busy;
        LanguageBox.IsEnabled = !busy;
    }

    /// <summary>
    /// Does nothing if the executable is missing; UseShellExecute starts it through the Windows
    /// shell.
    /// </summary>
    private void LaunchInstalledApplication()
    {
        var exe = Path.Combine(_options.InstallPath, "NASCom.exe");
        if (File.Exists(exe)) Process.Start(new ProcessStartInfo(exe) { WorkingDirectory = _options.InstallPath, UseShellExecute = true });
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) => Close();
}

/// <summary>
/// Uses the 64-bit registry view throughout, regardless of the process bitness.
/// </summary>
public static class RegistryService
{
    /// <summary>
    /// Tries the machine hive and falls back to the current-user hive only on access denied; other
    /// exceptions propagate. The language is always stored under the current user.
    /// </summary>
    public static void WriteUninstallEntry(string installPath, long estimatedBytes, string language)
    {
        try
        {
            using var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            WriteUninstallEntry(localMachine, installPath, estimatedBytes);
        }
        catch (UnauthorizedAccessException)
        {
            using var currentUser = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
            WriteUninstallEntry(currentUser, installPath, estimatedBytes);
        }
        using var root = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
        // CreateSubKey can return null, in which case the language value is skipped.
        using var product = root.CreateSubKey(@"Software\ZalbeDex IT\NASCom", true);
        product?.SetValue("Language", language);
    }

    /// <summary>
    /// Writes the Programs and Features values under the given root and throws if the uninstall key
    /// cannot be created.
    /// </summary>
    private static void WriteUninstallEntry(RegistryKey root, string installPath, long estimatedBytes)
    {
        using var uninstall = root.CreateSubKey(InstallerConfig.UninstallRegistrySubKey, true)
            ?? throw new InvalidOperationException("The uninstall registry entry could not be created.");
        var uninstaller = InstallerConfig.InstalledUninstallerPath(installPath);
        uninstall.SetValue("DisplayName", "NASCom");
        uninstall.SetValue("DisplayVersion", "1.2.0");
        uninstall.SetValue("Publisher", "ZalbeDex IT");
        uninstall.SetValue("InstallLocation", installPath);
        uninstall.SetValue("DisplayIcon", Path.Combine(installPath, "NASCom.exe") + ",0");
        // The uninstaller path is quoted so spaces in the install folder survive; the quiet
        // variant adds /quiet.
        uninstall.SetValue("UninstallString", "\"" + uninstaller + "\" /uninstall");
        uninstall.SetValue("QuietUninstallString", "\"" + uninstaller + "\" /uninstall /quiet");
        uninstall.SetValue("URLInfoAbout", "https://zalbedex.example");
        // EstimatedSize is in kilobytes and clamped to the DWORD range: 5,000,000 bytes gives
        // 4882, anything under 1024 bytes gives 1.
        uninstall.SetValue("EstimatedSize", (int)Math.Min(int.MaxValue, Math.Max(1L, estimatedBytes / 1024L)), RegistryValueKind.DWord);
        uninstall.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"));
        // A value of 1 for NoModify and NoRepair leaves only the uninstall action offered.
        uninstall.SetValue("NoModify", 1, RegistryValueKind.DWord);
        uninstall.SetValue("NoRepair", 1, RegistryValueKind.DWord);
        // The product key is written under the same hive as the uninstall entry, so the install
        // path stays next to it.
        using var product = root.CreateSubKey(@"Software\ZalbeDex IT\NASCom", true);
        product?.SetValue("InstallPath", installPath);
        product?.SetValue("Version", "1.2.0");
        product?.SetValue("Publisher", "ZalbeDex IT");
    }

    /// <summary>
    /// The machine entry wins when it holds a non-blank string; otherwise the user entry is
    /// returned as is, or null when absent.
    /// </summary>
    public static string? ReadInstallPath()
    {
        // The using statements without braces cover the following if, so both machine keys are
        // disposed before the user hive is opened.
        using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
        using (var uninstall = localMachine.OpenSubKey(InstallerConfig.UninstallRegistrySubKey))
        if (uninstall?.GetValue("InstallLocation") is string machineValue && !string.IsNullOrWhiteSpace(machineValue))
            return machineValue;
        using var currentUser = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
        using var userUninstall = currentUser.OpenSubKey(InstallerConfig.UninstallRegistrySubKey);
        return userUninstall?.GetValue("InstallLocation") as string;
    }

    /// <summary>
    /// Deletes the uninstall and product keys in both hives, the association keys under the machine
    /// Classes key, and the autorun values. Each step logs its own failure and the rest still run.
    /// </summary>
    public static void RemoveProductEntries(InstallerLogger log)
    {
        using var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        DeleteSubKeyTree(localMachine, InstallerConfig.UninstallRegistrySubKey, log);
        DeleteSubKeyTree(localMachine, @"Software\ZalbeDex IT\NASCom", log);
        using var currentUser = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
        DeleteSubKeyTree(currentUser, InstallerConfig.UninstallRegistrySubKey, log);
        DeleteSubKeyTree(currentUser, @"Software\ZalbeDex IT\NASCom", log);
        foreach (var extension in InstallerConfig.FileAssociations)
            DeleteSubKeyTree(localMachine, @"Software\Classes\" + extension, log);
        foreach (var protocol in InstallerConfig.ProtocolAssociations)
            DeleteSubKeyTree(localMachine, @"Software\Classes\" + protocol, log);
        // Without admin rights the machine-wide Run key cannot be opened for writing; that is
        // logged like a key that cannot be deleted, and the uninstall goes on.
        try
        {
            using var run = localMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
            // run is null when the key does not exist, and DeleteValue with false ignores values
            // that are already gone.
            foreach (var valueName in InstallerConfig.AutoRunValueNames) run?.DeleteValue(valueName, false);
        }
        catch (Exception ex)
        {
            log.Write(@"Registry cleanup warning for Software\Microsoft\Windows\CurrentVersion\Run: " + ex.Message);
        }
    }

    /// <summary>
    /// A missing key does not throw and is logged as removed; any other failure, such as access
    /// denied, becomes a warning.
    /// </summary>
    private static void DeleteSubKeyTree(RegistryKey root, string path, InstallerLogger log)
    {
        try
        {
            root.DeleteSubKeyTree(path, false);
            log.Write("Registry removed: " + path);
        }
        catch (Exception ex)
        {
            log.Write("Registry cleanup warning for " + path + ": " + ex.Message);
        }
    }
}
