using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NASCom.Models;
using NASCom.Services;

namespace NASCom;

public partial class MainWindow : Window
{
    private string _localPath = FilePaneService.ThisPcPath;

    public MainWindow()
    {
        InitializeComponent();
        LanguageBox.ItemsSource = LocalizationService.SupportedLanguages;
        LanguageBox.SelectedValue = LocalizationService.CurrentLanguage;
        // Hooked after the first selection, so that starting the window does not write the
        // language back to the settings file.
        LanguageBox.SelectionChanged += Language_Changed;
        ApplyTexts();
    }

    private static string T(string key) => LocalizationService.T(key);

    /// <summary>
    /// Sets every text of the window again. The panes are refreshed too, because the names of the
    /// standard folders and the Type column follow the language.
    /// </summary>
    private void ApplyTexts()
    {
        Title = T("AppTitle");
        AboutButton.Content = AboutLocalization.Current.WindowTitle;
        LocalUpButton.Content = T("Up");
        var columns = ((GridView)LocalList.View).Columns;
        columns[1].Header = T("ColumnName");
        columns[2].Header = T("ColumnType");
        columns[3].Header = T("ColumnSize");
        columns[4].Header = T("ColumnModified");
        LoadLocal(_localPath);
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
        LoadLocal(Directory.GetParent(_localPath)?.FullName ?? FilePaneService.ThisPcPath);
    }

    private void ShowError(Exception exception) =>
        MessageBox.Show(this, exception.Message, OperationLocalization.Current.FileOperationTitle, MessageBoxButton.OK, MessageBoxImage.Error);
}
