using System.Windows;

namespace NASCom;

/// <summary>
/// Asks for one line of text: the two-factor code, or the name of a new folder or item.
/// </summary>
public partial class PromptWindow : Window
{
    public PromptWindow(string title, string heading, string description, string confirm, string cancel, string value = "")
    {
        InitializeComponent();
        Title = title;
        HeadingText.Text = heading;
        DescriptionText.Text = description;
        DescriptionText.Visibility = string.IsNullOrEmpty(description) ? Visibility.Collapsed : Visibility.Visible;
        ConfirmButton.Content = confirm;
        CancelButton.Content = cancel;
        ValueBox.Text = value;
        Loaded += (_, _) => { ValueBox.Focus(); ValueBox.SelectAll(); };
    }

    public string Value => ValueBox.Text.Trim();

    private void Confirm_Click(object sender, RoutedEventArgs e)
    {
        if (Value.Length > 0) DialogResult = true;
    }
}
