using System.Windows;
using NASCom.Models;
using NASCom.Services;

namespace NASCom;

/// <summary>
/// Asks for a destination on the NAS: a share and an optional subfolder below it.
/// </summary>
public partial class MoveTargetWindow : Window
{
    public MoveTargetWindow(IReadOnlyList<FileEntry> shares, string currentShare)
    {
        InitializeComponent();
        var texts = OperationLocalization.Current;
        Title = texts.MoveTargetTitle;
        TargetDriveLabel.Text = texts.TargetDrive;
        SubfolderLabel.Text = texts.Subfolder;
        MoveButton.Content = texts.Move;
        CancelButton.Content = texts.Cancel;
        TargetDriveBox.ItemsSource = shares;
        TargetDriveBox.SelectedValue = currentShare;
    }

    /// <summary>
    /// The share's path, with the subfolder appended when one was entered, for example
    /// "/photo/2024".
    /// </summary>
    public string Destination => string.IsNullOrWhiteSpace(SubfolderBox.Text.Trim('/', ' '))
        ? (string)TargetDriveBox.SelectedValue
        : (string)TargetDriveBox.SelectedValue + "/" + SubfolderBox.Text.Trim('/', ' ');

    private void Move_Click(object sender, RoutedEventArgs e)
    {
        if (TargetDriveBox.SelectedValue is string) DialogResult = true;
    }
}
