/*
 * Keeps one activation record per Windows user as JSON in the local application data folder. Save
 * writes it after a license check, Load reads it back and turns any failure into an empty profile,
 * and HasUsableActivation judges a loaded profile.
 */
using System.IO;
using System.Text.Json;

namespace NASCom.Services;

public sealed class LicenseProfile
{
    public bool IsActivated { get; set; }
    public string CustomerName { get; set; } = "";
    public string Email { get; set; } = "";
    public string SerialKey { get; set; } = "";
    public DateTimeOffset? LastValidatedUtc { get; set; }
    public DateTimeOffset? ValidUntilUtc { get; set; }
}

public static class LicenseProfileStore
{
    private static readonly string FilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "NASCom", "license-profile.json");

    public static LicenseProfile Load()
    {
        try
        {
            // A missing file, unreadable text and malformed JSON all land in the catch, and a JSON
            // literal null deserializes to null; each of these returns a fresh profile whose
            // IsActivated is false.
            return JsonSerializer.Deserialize<LicenseProfile>(File.ReadAllText(FilePath)) ?? new LicenseProfile();
        }
        catch
        {
            return new LicenseProfile();
        }
    }

    public static void Save(string customerName, string email, string serialKey, LicenseResult result)
    {
        // WriteAllText does not create folders, so the directory is created first. Exceptions from
        // either call reach the caller, and each save replaces the whole file.
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(new LicenseProfile
        {
            CustomerName = customerName.Trim(),
            Email = email.Trim(),
            SerialKey = serialKey.Trim(),
            IsActivated = true,
            LastValidatedUtc = DateTimeOffset.UtcNow,
            ValidUntilUtc = result.ValidUntil
        }));
    }

    /// <summary>
    /// Only the flag and three non-blank fields are checked; LastValidatedUtc and ValidUntilUtc
    /// play no part here.
    /// </summary>
    public static bool HasUsableActivation(LicenseProfile profile) =>
        profile.IsActivated
        && !string.IsNullOrWhiteSpace(profile.CustomerName)
        && !string.IsNullOrWhiteSpace(profile.Email)
        && !string.IsNullOrWhiteSpace(profile.SerialKey);
}
