/*
 * A two-pane file manager. The left pane browses local folders, starting at This PC. The right
 * pane shows either a DSM share through the connected SynologyClient or a mapped network drive
 * through the file system, and a path starting with a slash marks the DSM case. The handlers share
 * each pane's current folder, the client and the list of shares. Each file operation runs through
 * RunAsync, which turns failures into a message box, and RefreshAsync then reloads both panes.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NASCom.Models;
using NASCom.Services;

namespace NASCom;

public partial class MainWindow : Window
{
    /// <summary>
    /// Starts on the This PC sentinel, which LoadLocal lists as the Explorer home entries instead
    /// of as a directory.
    /// </summary>
    private string _localPath = FilePaneService.ThisPcPath;
    /// <summary>
    /// Null while not connected; it is disposed on disconnect, when a new connection replaces it,
    /// and when the window closes.
    /// </summary>
    private SynologyClient? _client;
    private IReadOnlyList<FileEntry> _shares = [];
    /// <summary>
    /// Set from the connection dialog; TransferAsync writes the settings back after an upload only
    /// when this is true.
    /// </summary>
    private bool _connectionSaved;
    /// <summary>
    /// The folder shown in the NAS pane: a DSM path such as "/photo/2024" on a share (only while
    /// connected), a Windows path such as "Z:\Daten" on a mapped network drive, or empty when
    /// nothing is open.
    /// </summary>
    private string _nasPath = "";

    public MainWindow()
    {
        InitializeComponent();
        LanguageBox.ItemsSource = LocalizationService.SupportedLanguages;
        LanguageBox.SelectedValue = LocalizationService.CurrentLanguage;
        // Hooked after the first selection, so that starting the window does not write the
        // language back to the settings file.
        LanguageBox.SelectionChanged += Language_Changed;
        // Before any connection _shares is empty, so the drive box lists only the mapped network
        // drives.
        FillDriveBox();
        ApplyTexts();
        Closed += (_, _) => _client?.Dispose();
    }

    private static string T(string key) => LocalizationService.T(key);

    /// <summary>
    /// Paths on a share start with a slash; local and mapped-drive paths never do.
    /// </summary>
    private static bool IsNasPath(string path) => path.StartsWith('/');

    /// <summary>
    /// Sets every text of the window again. The panes are refreshed too, because the names of the
    /// standard folders and the Type column follow the language.
    /// </summary>
    private void ApplyTexts()
    {
        var operations = OperationLocalization.Current;
        Title = T("AppTitle");
        AboutButton.Content = AboutLocalization.Current.WindowTitle;
        ConnectButton.Content = ConnectionLocalization.Current.WindowTitle;
        DisconnectButton.Content = T("DisconnectNas");
        LocalUpButton.Content = NasUpButton.Content = T("Up");
        LocalNewFolderButton.Content = NasNewFolderButton.Content = T("NewFolder");
        LocalRenameButton.Content = NasRenameButton.Content = T("Rename");
        LocalDeleteButton.Content = NasDeleteButton.Content = operations.DeleteTitle;
        NasMoveButton.Content = operations.Move;
        UploadButton.Content = T("Upload");
        DownloadButton.Content = T("Download");
        MoveToNasButton.Content = T("MoveToNas");
        MoveToPcButton.Content = T("MoveToPc");
        // Columns 1 to 4 are relabelled in both lists and column 0 keeps its header, so each
        // GridView needs at least five columns.
        foreach (var list in new[] { LocalList, NasList })
        {
            var columns = ((GridView)list.View).Columns;
            columns[1].Header = T("ColumnName");
            columns[2].Header = T("ColumnType");
            columns[3].Header = T("ColumnSize");
            columns[4].Header = T("ColumnModified");
        }
        if (_client is not null) NasStatusText.Text = LocalizationService.Format("ConnectedWithSynology", _client.Settings.Server);
        // The local pane is listed again so the standard folder names change language; the NAS
        // list is only redrawn from the items it already holds, without asking DSM again.
        LoadLocal(_localPath);
        NasList.Items.Refresh();
    }

    private void Language_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (LanguageBox.SelectedValue is not string code) return;
        LocalizationService.SetLanguage(code, save: true);
        ApplyTexts();
    }

    private void About_Click(object sender, RoutedEventArgs e) => new AboutWindow { Owner = this }.ShowDialog();

    private void LoadLocal(string path)
    {
        try
        {
            // _localPath is set only after the listing succeeds, so a folder that cannot be read
            // leaves the pane on the previous one and shows the error.
            var entries = path == FilePaneService.ThisPcPath ? FilePaneService.GetExplorerHomeEntries() : FilePaneService.GetEntries(path);
            _localPath = path;
            LocalList.ItemsSource = entries;
            LocalPathText.Text = path == FilePaneService.ThisPcPath ? T("ThisPc") : path;
            LocalStatusText.Text = LocalizationService.Format("LocalElements", entries.Count);
        }
        catch (Exception exception)
        {
            ShowError(exception);
        }
    }

    private void LocalList_DoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (LocalList.SelectedItem is FileEntry { IsDirectory: true } entry) LoadLocal(entry.FullPath);
    }

    /// <summary>
    /// From a drive root, whose parent is null, Up leads back to This PC.
    /// </summary>
    private void LocalUp_Click(object sender, RoutedEventArgs e)
    {
        if (_localPath == FilePaneService.ThisPcPath) return;
        // For example C:\Daten\Fotos leads to C:\Daten, while C:\ has no parent and leads to This
        // PC.
        LoadLocal(Directory.GetParent(_localPath)?.FullName ?? FilePaneService.ThisPcPath);
    }

    private void Connect_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new ConnectionWindow { Owner = this };
        if (dialog.ShowDialog() != true || dialog.Client is null) return;
        // The old client is disposed and the NAS pane cleared before the new client is taken over.
        Disconnect_Click(sender, e);
        _client = dialog.Client;
        _shares = dialog.Shares;
        _connectionSaved = dialog.SaveConnection;
        DisconnectButton.IsEnabled = true;
        NasStatusText.Text = LocalizationService.Format("ConnectedWithSynology", _client.Settings.Server);
        FillDriveBox();
        // With at least one share, the first is selected in the drive box; with none, no entry is
        // selected.
        if (_shares.Count > 0) DriveBox.SelectedIndex = 0;
    }

    private void Disconnect_Click(object sender, RoutedEventArgs e)
    {
        _client?.Dispose();
        _client = null;
        _shares = [];
        // An empty path marks the NAS pane as closed, so RefreshAsync skips it and the pane
        // operations return early.
        _nasPath = "";
        NasList.ItemsSource = null;
        NasPathText.Text = "";
        NasStatusText.Text = "";
        DisconnectButton.IsEnabled = false;
        FillDriveBox();
    }

    /// <summary>
    /// The shares are listed by their DSM path, followed by the mapped network drives as
    /// NetworkShareConnector shows them.
    /// </summary>
    private void FillDriveBox() =>
        DriveBox.ItemsSource = _shares.Select(share => share.FullPath).Concat(NetworkShareConnector.GetMappedNetworkDrives()).ToList();

    private async void Drive_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (DriveBox.SelectedItem is not string drive) return;
        // A DSM share is already a path; a mapped-drive entry is turned into its drive path by
        // NetworkShareConnector.
        await RunAsync(() => LoadNasAsync(IsNasPath(drive) ? drive : NetworkShareConnector.GetDrivePath(drive)));
    }

    private async Task LoadNasAsync(string path)
    {
        IReadOnlyList<FileEntry> entries;
        if (IsNasPath(path))
        {
            // Slash paths come only from the shares of the connected client, and disconnecting
            // clears _nasPath, so the client is set here.
            entries = await _client!.ListFolderAsync(path);
        }
        else
        {
            // VerifyAccess throws for a share that cannot be reached, such as
            // DirectoryNotFoundException for a missing one, before any listing is tried.
            NetworkShareConnector.VerifyAccess(path);
            entries = FilePaneService.GetEntries(path);
        }
        // The pane state changes only after the listing succeeded; a failure leaves the previous
        // folder and list in place.
        _nasPath = path;
        NasList.ItemsSource = entries;
        NasPathText.Text = path;
        NasMoveButton.IsEnabled = IsNasPath(path);
    }

    private async void NasList_DoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (NasList.SelectedItem is FileEntry { IsDirectory: true } entry) await RunAsync(() => LoadNasAsync(entry.FullPath));
    }

    /// <summary>
    /// Up stops at the share, or at the root of the mapped drive.
    /// </summary>
    private async void NasUp_Click(object sender, RoutedEventArgs e)
    {
        // On a share, /photo/2024 leads to /photo, while /photo has its only slash at index 0 and
        // gives null, so Up stays at the share; on a mapped drive Z:\Daten leads to Z:\, and Z:\
        // or an empty path gives null.
        var parent = IsNasPath(_nasPath)
            ? _nasPath.LastIndexOf('/') > 0 ? _nasPath[.._nasPath.LastIndexOf('/')] : null
            : _nasPath == "" ? null : Directory.GetParent(_nasPath)?.FullName;
        if (parent is not null) await RunAsync(() => LoadNasAsync(parent));
    }

    private async void Upload_Click(object sender, RoutedEventArgs e) => await TransferAsync(toNas: true, move: false);

    private async void Download_Click(object sender, RoutedEventArgs e) => await TransferAsync(toNas: false, move: false);

    private async void MoveToNas_Click(object sender, RoutedEventArgs e) => await TransferAsync(toNas: true, move: true);

    private async void MoveToPc_Click(object sender, RoutedEventArgs e) => await TransferAsync(toNas: false, move: true);

    /// <summary>
    /// Transfers the selected files of one pane into the folder of the other, one by one. A share
    /// goes through DSM; a mapped network drive is copied as a file system. A move deletes each
    /// source once its copy has arrived.
    /// </summary>
    private async Task TransferAsync(bool toNas, bool move)
    {
        var texts = OperationLocalization.Current;
        // Selected folders are skipped; if only folders are selected, the message below asks for
        // files.
        var files = (toNas ? LocalList : NasList).SelectedItems.Cast<FileEntry>().Where(entry => !entry.IsDirectory).ToList();
        if (files.Count == 0)
        {
            MessageBox.Show(this, texts.SelectFiles, texts.NoFilesTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        var target = toNas ? _nasPath : _localPath;
        var viaDsm = IsNasPath(_nasPath);
        await RunAsync(async () =>
        {
            // Checked inside RunAsync, so a target pane with no folder open, or at This PC, ends
            // in the error message box.
            if (target is "" or FilePaneService.ThisPcPath) throw new InvalidOperationException(T("SelectFolder"));
            // The progress window is modeless and the main window is disabled, so no other
            // operation starts during the batch.
            var window = new TransferWindow { Owner = this };
            window.Show();
            IsEnabled = false;
            try
            {
                // A failure stops the loop: files handled before it stay transferred, and in a
                // move already deleted, while the rest are not touched and the settings are not
                // saved.
                for (var i = 0; i < files.Count; i++)
                {
                    var file = files[i];
                    // A fresh Progress per file, created on the UI thread, so its reports reach
                    // the window on that thread.
                    var progress = new Progress<TransferProgressInfo>(window.Report);
                    // The method shown is SMB for a mapped drive, the preferred method of the
                    // settings for an upload through DSM, and FileStation for a download.
                    var method = !viaDsm ? "SMB" : toNas ? _client!.Settings.PreferredTransferMethod : "FileStation";
                    window.StartFile(move ? texts.Moving : texts.Transferring, method, file.Name, i + 1, files.Count);
                    // CopyAsync reports a fraction, turned into bytes here: 0.5 of a 10 MB file
                    // shows as 5 MB of 10 MB.
                    if (!viaDsm)
                        await FilePaneService.CopyAsync(file.FullPath, target, new Progress<double>(part => window.Report(new((long)(part * file.Size), file.Size))));
                    else if (toNas)
                        await TransferFallbackService.UploadAsync(_client!, file.FullPath, target, progress);
                    else
                        await _client!.DownloadFileAsync(file.FullPath, target, progress);

                    // A move deletes the source only after its copy finished: on the NAS through
                    // DSM after a download, otherwise on disk, which covers local files and
                    // mapped-drive files.
                    if (!move) continue;
                    if (viaDsm && !toNas) await _client!.DeleteAsync([file]);
                    else File.Delete(file.FullPath);
                }
                // The method that TransferFallbackService settled on is kept for the next start.
                if (viaDsm && toNas && _connectionSaved) ConnectionProfileStore.Save(_client!.Settings);
                var done = toNas ? move ? texts.MovedToNas : texts.Uploaded : move ? texts.MovedToPc : texts.Downloaded;
                StatusText.Text = string.Format(done, files.Count);
            }
            finally
            {
                // Runs on failure too, so the progress window closes and the main window is
                // enabled again.
                window.Close();
                IsEnabled = true;
            }
        });
        // Both panes are reloaded even after a failure, showing how much of the batch arrived.
        await RefreshAsync();
    }

    private async void NasMove_Click(object sender, RoutedEventArgs e)
    {
        var texts = OperationLocalization.Current;
        var entries = NasList.SelectedItems.Cast<FileEntry>().ToList();
        if (entries.Count == 0 || !IsNasPath(_nasPath)) return;
        // The dialog preselects the current share: /photo/2024 gives /photo.
        var dialog = new MoveTargetWindow(_shares, "/" + _nasPath.Split('/', StringSplitOptions.RemoveEmptyEntries)[0]) { Owner = this };
        if (dialog.ShowDialog() != true) return;

        var destination = dialog.Destination;
        // A folder cannot be moved into itself or below it: /photo/a into /photo/a/b is refused,
        // while /photo/ab is allowed because of the trailing slash in the check.
        if (entries.Any(entry => entry.IsDirectory && (destination == entry.FullPath || destination.StartsWith(entry.FullPath + "/", StringComparison.Ordinal))))
        {
            MessageBox.Show(this, texts.InvalidMove, texts.InvalidMoveTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        await RunAsync(async () =>
        {
            await _client!.MoveAsync(entries, destination);
            StatusText.Text = string.Format(texts.NasMoved, entries.Count);
        });
        await RefreshAsync();
    }

    /// <summary>
    /// The buttons under each pane carry the pane in their Tag: "Local" or "Nas".
    /// </summary>
    private static bool IsLocal(object sender) => (string)((Button)sender).Tag == "Local";

    private async void Delete_Click(object sender, RoutedEventArgs e)
    {
        var texts = OperationLocalization.Current;
        var local = IsLocal(sender);
        var folder = local ? _localPath : _nasPath;
        var entries = (local ? LocalList : NasList).SelectedItems.Cast<FileEntry>().ToList();
        if (entries.Count == 0 || folder is "" or FilePaneService.ThisPcPath) return;
        if (MessageBox.Show(this, string.Format(local ? texts.DeleteLocal : texts.DeleteNas, entries.Count), texts.DeleteTitle,
                MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;

        await RunAsync(async () =>
        {
            // A share deletes all entries in one DSM call; local and mapped-drive entries are
            // deleted one by one, folders with their contents, so a failure leaves the earlier
            // ones deleted.
            if (IsNasPath(folder))
            {
                await _client!.DeleteAsync(entries);
                return;
            }
            foreach (var entry in entries)
            {
                if (entry.IsDirectory) Directory.Delete(entry.FullPath, recursive: true);
                else File.Delete(entry.FullPath);
            }
        });
        await RefreshAsync();
    }

    private async void NewFolder_Click(object sender, RoutedEventArgs e)
    {
        var local = IsLocal(sender);
        var folder = local ? _localPath : _nasPath;
        if (folder is "" or FilePaneService.ThisPcPath) return;
        var name = Prompt(T(local ? "NewLocalFolderPrompt" : "NewNasFolderPrompt"), "");
        // Null means the prompt was cancelled; a confirmed name is trimmed and never empty.
        if (name is null) return;

        await RunAsync(async () =>
        {
            if (IsNasPath(folder)) await _client!.CreateFolderAsync(folder, name);
            else Directory.CreateDirectory(Path.Combine(folder, name));
        });
        await RefreshAsync();
    }

    private async void Rename_Click(object sender, RoutedEventArgs e)
    {
        var local = IsLocal(sender);
        var folder = local ? _localPath : _nasPath;
        if ((local ? LocalList : NasList).SelectedItem is not FileEntry entry || folder is "" or FilePaneService.ThisPcPath) return;
        var name = Prompt(T("NewNamePrompt"), entry.Name);
        if (name is null || name == entry.Name) return;

        await RunAsync(async () =>
        {
            if (IsNasPath(folder)) await _client!.RenameAsync(entry.FullPath, name);
            else if (entry.IsDirectory) Directory.Move(entry.FullPath, Path.Combine(folder, name));
            else File.Move(entry.FullPath, Path.Combine(folder, name));
        });
        await RefreshAsync();
    }

    private string? Prompt(string heading, string value)
    {
        var prompt = new PromptWindow(T("AppTitle"), heading, "", "OK", OperationLocalization.Current.Cancel, value) { Owner = this };
        return prompt.ShowDialog() == true ? prompt.Value : null;
    }

    private async Task RefreshAsync()
    {
        // LoadLocal shows its own errors, so a failing local folder does not stop the NAS pane
        // from reloading.
        LoadLocal(_localPath);
        if (_nasPath != "") await RunAsync(() => LoadNasAsync(_nasPath));
    }

    /// <summary>
    /// Any failure of a file operation is shown, and the window stays usable.
    /// </summary>
    private async Task RunAsync(Func<Task> operation)
    {
        // The handlers that await this are async void, where an uncaught exception would reach the
        // dispatcher, so failures end here as a message box.
        try
        {
            await operation();
        }
        catch (Exception exception)
        {
            ShowError(exception);
        }
    }

    private void ShowError(Exception exception) =>
        MessageBox.Show(this, exception.Message, OperationLocalization.Current.FileOperationTitle, MessageBoxButton.OK, MessageBoxImage.Error);
}
