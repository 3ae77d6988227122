using System.Net.Http;
using System.Security.Authentication;
using System.Windows;
using NASCom.Models;
using NASCom.Services;

namespace NASCom;

/// <summary>
/// Signs in to DSM and hands the signed-in client and its shares to the main window.
/// </summary>
public partial class ConnectionWindow : Window
{
    private readonly ConnectionTexts _texts = ConnectionLocalization.Current;
    private readonly NasConnectionSettings _stored = ConnectionProfileStore.Load();

    public ConnectionWindow()
    {
        InitializeComponent();
        ApplyLocalization();

        ServerBox.Text = _stored.Server;
        PortBox.Text = _stored.Port.ToString();
        HttpsBox.IsChecked = _stored.UseHttps;
        CertificateBox.IsChecked = _stored.AcceptUntrustedCertificate;
        UsernameBox.Text = _stored.Username;
        PasswordBox.Password = _stored.Password;
        // A stored server means the connection was saved before, so saving stays on.
        SaveBox.IsChecked = !string.IsNullOrWhiteSpace(_stored.Server);
    }

    public SynologyClient? Client { get; private set; }

    public IReadOnlyList<FileEntry> Shares { get; private set; } = [];

    public bool SaveConnection => SaveBox.IsChecked == true;

    private void ApplyLocalization()
    {
        Title = _texts.WindowTitle;
        HeadingText.Text = _texts.Heading;
        SubtitleText.Text = _texts.Subtitle;
        ServerHeading.Text = _texts.Server;
        AddressLabel.Text = _texts.Address;
        CertificateBox.Content = _texts.Certificate;
        CredentialsHeading.Text = _texts.Credentials;
        UsernameLabel.Text = _texts.Username;
        PasswordLabel.Text = _texts.Password;
        SaveBox.Content = _texts.Save;
        HintText.Text = _texts.Hint;
        CancelButton.Content = _texts.Cancel;
        ConnectButton.Content = _texts.Connect;
    }

    /// <summary>
    /// Async void is needed for a WPF click handler, so every failure is caught here.
    /// </summary>
    private async void Connect_Click(object sender, RoutedEventArgs e)
    {
        if (!int.TryParse(PortBox.Text.Trim(), out var port) || port is < 1 or > 65535)
        {
            StatusText.Text = _texts.InvalidPort;
            return;
        }
        if (string.IsNullOrWhiteSpace(ServerBox.Text) || string.IsNullOrWhiteSpace(UsernameBox.Text) || string.IsNullOrEmpty(PasswordBox.Password))
        {
            StatusText.Text = _texts.Required;
            return;
        }

        var settings = new NasConnectionSettings
        {
            Server = ServerBox.Text.Trim(),
            Port = port,
            UseHttps = HttpsBox.IsChecked == true,
            AcceptUntrustedCertificate = CertificateBox.IsChecked == true,
            Username = UsernameBox.Text.Trim(),
            Password = PasswordBox.Password
        };
        // The device token and the transfer method found earlier belong to the same account on
        // the same NAS, so they are kept only for that one.
        var sameAccount = string.Equals(_stored.Server, settings.Server, StringComparison.OrdinalIgnoreCase)
                          && string.Equals(_stored.Username, settings.Username, StringComparison.Ordinal);
        if (sameAccount)
        {
            settings.DeviceId = _stored.DeviceId;
            settings.PreferredTransferMethod = _stored.PreferredTransferMethod;
        }

        var client = new SynologyClient(settings);
        try
        {
            IsEnabled = false;
            StatusText.Text = _texts.Checking;
            IReadOnlyList<FileEntry>? shares = null;
            if (sameAccount && !string.IsNullOrWhiteSpace(_stored.SessionId))
            {
                StatusText.Text = _texts.SavedSession;
                client.RestoreSession(_stored.SessionId, _stored.SynoToken);
                try { shares = await client.GetSharesAsync(); }
                catch (Exception) { StatusText.Text = _texts.Checking; }
            }

            shares ??= await LoginAsync(client, settings);
            if (shares is null)
            {
                client.Dispose();
                StatusText.Text = _texts.OtpRequired;
                return;
            }

            // A restored session brings no device id of its own, so the stored one is kept.
            if (!string.IsNullOrWhiteSpace(client.DeviceId)) settings.DeviceId = client.DeviceId;
            settings.SessionId = client.SessionId;
            settings.SynoToken = client.SynoToken;
            if (SaveConnection) ConnectionProfileStore.Save(settings);

            StatusText.Text = shares.Count == 0 ? _texts.NoShares : string.Format(_texts.Success, shares.Count);
            Client = client;
            Shares = shares;
            // The result stays readable for a moment before the dialog closes.
            await Task.Delay(700);
            DialogResult = true;
        }
        catch (Exception exception)
        {
            client.Dispose();
            StatusText.Text = "";
            var certificate = exception is HttpRequestException { HttpRequestError: HttpRequestError.SecureConnectionError }
                              || exception.InnerException is AuthenticationException;
            MessageBox.Show(this, $"{_texts.Details}:\n{exception.Message}" + (certificate ? "\n\n" + _texts.CertificateHint : ""),
                _texts.FailureTitle, MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            IsEnabled = true;
        }
    }

    /// <summary>
    /// DSM answers 403 or 406 when it wants a two-factor code; the login is then sent again with
    /// the code. Null means the code prompt was cancelled.
    /// </summary>
    private async Task<IReadOnlyList<FileEntry>?> LoginAsync(SynologyClient client, NasConnectionSettings settings)
    {
        try
        {
            return await client.LoginAndGetSharesAsync(settings, "");
        }
        catch (SynologyApiException exception) when (exception.Code is "403" or "406")
        {
            var prompt = new PromptWindow(_texts.OtpTitle, _texts.OtpHeading, _texts.OtpDescription, _texts.Confirm, _texts.Cancel) { Owner = this };
            if (prompt.ShowDialog() != true) return null;
            return await client.LoginAndGetSharesAsync(settings, prompt.Value);
        }
    }
}
