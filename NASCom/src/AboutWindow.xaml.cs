/*
 * Fills every text of the About window from the texts for the current language, once, when the
 * window is built; nothing changes them afterwards.
 */
using System.Reflection;
using System.Windows;
using NASCom.Services;

namespace NASCom;

public partial class AboutWindow : Window
{
    public AboutWindow()
    {
        InitializeComponent();
        var texts = AboutLocalization.Current;
        Title = texts.WindowTitle;
        HeadingText.Text = texts.WindowTitle;
        SubtitleText.Text = texts.Subtitle;
        VersionText.Text = string.Format(texts.Version, Assembly.GetExecutingAssembly().GetName().Version?.ToString(3));
        PublisherHeading.Text = texts.PublisherHeading;
        CountryText.Text = texts.Country;
        RightsHeading.Text = texts.RightsHeading;
        RightsText.Text = texts.Rights;
        UseHeading.Text = texts.UseHeading;
        UseText.Text = texts.Use;
        BackupHeading.Text = texts.BackupHeading;
        BackupText.Text = texts.Backup;
        PrivacyHeading.Text = texts.PrivacyHeading;
        PrivacyText.Text = texts.Privacy;
        WarrantyHeading.Text = texts.WarrantyHeading;
        WarrantyText.Text = texts.Warranty;
        CloseButton.Content = texts.Close;
    }
}
