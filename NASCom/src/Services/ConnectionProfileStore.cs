/*
 * Persists NAS connection settings as JSON in a NASCom folder under the current user's local
 * application data. Save copies the settings into the private StoredProfile shape, first
 * encrypting the password, device id, session id and token with Windows DPAPI for the current user
 * and Base64-encoding them. Load reverses this. Any failure in Load, such as a missing file, bad
 * JSON or a value this user cannot decrypt, yields default settings instead of an exception.
 */
using NASCom.Models;

using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace NASCom.Services;

public static class ConnectionProfileStore
{
    private static readonly string FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NASCom", "connection.json");

    public static NasConnectionSettings Load()
    {
        try
        {
            // ReadAllText throws when the file does not exist yet; the catch below turns that into
            // defaults.
            var stored = JsonSerializer.Deserialize<StoredProfile>(File.ReadAllText(FilePath));
            // A file containing the JSON literal null deserializes to null.
            if (stored is null) return new NasConnectionSettings();
            return new NasConnectionSettings
            {
                Server = stored.Server,
                Port = stored.Port,
                UseHttps = stored.UseHttps,
                AcceptUntrustedCertificate = stored.AcceptUntrustedCertificate,
                Username = stored.Username,
                Password = string.IsNullOrEmpty(stored.Password) ? "" : Decrypt(stored.Password),
                DeviceId = string.IsNullOrEmpty(stored.DeviceId) ? "" : Decrypt(stored.DeviceId),
                SessionId = string.IsNullOrEmpty(stored.SessionId) ? "" : Decrypt(stored.SessionId),
                SynoToken = string.IsNullOrEmpty(stored.SynoToken) ? "" : Decrypt(stored.SynoToken),
                PreferredTransferMethod = stored.PreferredTransferMethod
            };
        }
        catch { return new NasConnectionSettings(); }
    }

    public static void Save(NasConnectionSettings settings)
    {
        // Creates the NASCom folder on first save; GetDirectoryName cannot be null here because
        // FilePath always has a parent directory.
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        var stored = new StoredProfile
        {
            Server = settings.Server,
            Port = settings.Port,
            UseHttps = settings.UseHttps,
            AcceptUntrustedCertificate = settings.AcceptUntrustedCertificate,
            Username = settings.Username,
            Password = Encrypt(settings.Password),
            DeviceId = Encrypt(settings.DeviceId),
            SessionId = Encrypt(settings.SessionId),
            SynoToken = Encrypt(settings.SynoToken),
            PreferredTransferMethod = settings.PreferredTransferMethod
        };
        // Replaces the whole file; unlike Load, errors here reach the caller.
        File.WriteAllText(FilePath, JsonSerializer.Serialize(stored));
    }

    /// <summary>
    /// The DPAPI blob is binary, so Base64 lets it sit in a JSON string; only the same Windows user
    /// can unprotect it.
    /// </summary>
    private static string Encrypt(string value) => Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser));

    private static string Decrypt(string value) => Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser));

    /// <summary>
    /// Property initializers supply values for keys absent from the JSON, for example a missing
    /// Port reads as 5001.
    /// </summary>
    private sealed class StoredProfile
    {
        public string Server { get; set; } = "";
        public int Port { get; set; } = 5001;
        public bool UseHttps { get; set; } = true;
        public bool AcceptUntrustedCertificate { get; set; }
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        public string DeviceId { get; set; } = "";
        public string SessionId { get; set; } = "";
        public string SynoToken { get; set; } = "";
        public string PreferredTransferMethod { get; set; } = "FileStation";
    }
}
