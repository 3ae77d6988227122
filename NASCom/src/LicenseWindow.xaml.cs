/*
 * Runs a license sign-in dialog that applies localized texts, prefills name, email and serial from
 * the stored profile, and focuses the first blank field once loaded. Login needs all three fields
 * filled, locks the inputs, and awaits the license service. A failed result shows its message;
 * success saves the profile with the result and sets DialogResult. Network, timeout and other
 * errors become localized messages, and the inputs unlock afterwards.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using NASCom.Services;

namespace NASCom;

public partial class LicenseWindow : Window
{
    private const string ShopUrl = "https://shop.example/shop/product.php?slug=nascom-manager";
    /// <summary>
    /// Read once per window, so the texts follow the language in effect when the window is created.
    /// </summary>
    private readonly LicenseWindowTexts _texts = LicenseLocalization.Current;

    public LicenseWindow()
    {
        InitializeComponent();
        ApplyLocalization();

        var profile = LicenseProfileStore.Load();
        CustomerNameBox.Text = profile.CustomerName;
        EmailBox.Text = profile.Email;
        SerialBox.Text = profile.SerialKey;

        // Focus goes to an empty name first, then an empty email, otherwise the serial box.
        Loaded += (_, _) =>
        {
            if (string.IsNullOrWhiteSpace(CustomerNameBox.Text))
            {
                CustomerNameBox.Focus();
            }
            else if (string.IsNullOrWhiteSpace(EmailBox.Text))
            {
                EmailBox.Focus();
            }
            else
            {
                SerialBox.Focus();
            }
        };
    }

    private void ApplyLocalization()
    {
        Title = _texts.WindowTitle;
        HeadingText.Text = _texts.Heading;
        SubtitleText.Text = _texts.Subtitle;
        CustomerNameLabel.Text = _texts.CustomerName;
        EmailLabel.Text = _texts.Email;
        SerialLabel.Text = _texts.Serial;
        ProductCodeText.Text = _texts.ProductCode;
        NoSerialText.Text = _texts.NoSerial;
        PurchaseButton.Content = _texts.Purchase;
        ExitButton.Content = _texts.Exit;
        LoginButton.Content = _texts.Login;
    }

    private void Purchase_Click(object sender, RoutedEventArgs e)
    {
        // Shell execute lets the system's default handler open the URL, which a plain process
        // start cannot launch.
        Process.Start(new ProcessStartInfo(ShopUrl) { UseShellExecute = true });
    }

    private async void Login_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(CustomerNameBox.Text) ||
            string.IsNullOrWhiteSpace(EmailBox.Text) ||
            string.IsNullOrWhiteSpace(SerialBox.Text))
        {
            // The busy state has not been set yet, so returning here leaves nothing to undo.
            ResultText.Text = _texts.MissingFields;
            return;
        }

        try
        {
            SetBusy(true);
            ResultText.Foreground = System.Windows.Media.Brushes.SlateGray;
            ResultText.Text = _texts.Checking;

            var result = await new LicenseService()
                .AuthenticateAsync(CustomerNameBox.Text, EmailBox.Text, SerialBox.Text);

            if (!result.Success)
            {
                ResultText.Foreground = System.Windows.Media.Brushes.Firebrick;
                ResultText.Text = result.Message;
                return;
            }

            // Saved only after a successful result; setting DialogResult to true closes the window
            // when it was opened with ShowDialog.
            LicenseProfileStore.Save(CustomerNameBox.Text, EmailBox.Text, SerialBox.Text, result);
            DialogResult = true;
        }
        catch (HttpRequestException)
        {
            ResultText.Foreground = System.Windows.Media.Brushes.Firebrick;
            ResultText.Text = _texts.ServerUnavailable;
        }
        catch (TaskCanceledException)
        {
            // A cancelled or timed-out request lands here, apart from connection failures.
            ResultText.Foreground = System.Windows.Media.Brushes.Firebrick;
            ResultText.Text = _texts.Timeout;
        }
        catch (Exception exception)
        {
            ResultText.Foreground = System.Windows.Media.Brushes.Firebrick;
            ResultText.Text = string.Format(_texts.Failed, exception.Message);
        }
        finally
        {
            // Runs on every exit from the try, including the early return on a failed result, so
            // the inputs are always re-enabled.
            SetBusy(false);
        }
    }

    private void SetBusy(bool busy)
    {
        LoginButton.IsEnabled = !busy;
        CustomerNameBox.IsEnabled = !busy;
        EmailBox.IsEnabled = !busy;
        SerialBox.IsEnabled = !busy;
    }
}
