namespace NASCom.Services;

/// <summary>
/// Holds all texts of the About window for one language. Positional order matters, since every
/// construction must supply all sixteen strings in this sequence. Version keeps a {0} placeholder
/// for the program version.
/// </summary>
public sealed record AboutWindowTexts(
    string WindowTitle,
    string Subtitle,
    string Version,
    string PublisherHeading,
    string Country,
    string RightsHeading,
    string Rights,
    string UseHeading,
    string Use,
    string BackupHeading,
    string Backup,
    string PrivacyHeading,
    string Privacy,
    string WarrantyHeading,
    string Warranty,
    string Close);
