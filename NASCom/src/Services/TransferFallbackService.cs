/*
 * Uploads a local file to the NAS, trying transfer methods in turn until one succeeds. The method
 * stored as preferred in the settings runs first, then FileStation through the client, WebDAV as
 * an HTTP PUT and SMB as a copy onto a network share; the first to succeed becomes the new
 * preferred method.
 */
using System.IO;
using System.Net.Http;
using NASCom.Models;

namespace NASCom.Services;

public static class TransferFallbackService
{
    public static async Task<string> UploadAsync(SynologyClient client, string localPath, string remoteFolder, IProgress<TransferProgressInfo>? progress = null)
    {
        // Distinct drops the later duplicate of the preferred method, so no method runs twice; an
        // unrecognized preferred value is skipped by the continue branch.
        var order = new[] { client.Settings.PreferredTransferMethod, "FileStation", "WebDAV", "SMB" }.Distinct();
        var errors = new List<string>();
        foreach (var method in order)
        {
            try
            {
                if (method == "FileStation") await client.UploadFileAsync(localPath, remoteFolder, progress);
                else if (method == "WebDAV") await UploadWebDavAsync(client.Settings, localPath, remoteFolder, progress);
                else if (method == "SMB") await UploadSmbAsync(client.Settings, localPath, remoteFolder, progress);
                else continue;
                client.Settings.PreferredTransferMethod = method;
                return method;
            }
            catch (Exception exception) { errors.Add($"{method}: {exception.Message}"); }
        }
        // Reached only when every method threw; the message lists each method's error on its own
        // line.
        throw new InvalidOperationException("Keine Übertragungsmethode konnte die Datei hochladen.\n" + string.Join("\n", errors));
    }
    private static async Task UploadWebDavAsync(NasConnectionSettings settings, string localPath, string remoteFolder, IProgress<TransferProgressInfo>? progress)
    {
        var handler = new HttpClientHandler { Credentials = new System.Net.NetworkCredential(settings.Username, settings.Password) };
        if (settings.AcceptUntrustedCertificate) handler.ServerCertificateCustomValidationCallback = (_, _, _, _) => true;
        // An infinite timeout keeps large uploads from being cut off by HttpClient's default
        // limit.
        using var http = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
        // Each folder segment and the file name are escaped separately so the slashes stay
        // literal, e.g. folder /home/my docs and file a.txt give home/my%20docs/a.txt.
        var remote = string.Join('/', remoteFolder.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.EscapeDataString)) + "/" + Uri.EscapeDataString(Path.GetFileName(localPath));
        var fileStream = File.OpenRead(localPath);
        using var content = new StreamContent(new ProgressReadStream(fileStream, fileStream.Length, progress));
        var scheme = settings.UseHttps ? "https" : "http";
        var port = settings.UseHttps ? 5006 : 5005;
        using var response = await http.PutAsync($"{scheme}://{settings.Server}:{port}/{remote}", content);
        if (!response.IsSuccessStatusCode)
        {
            var detail = await response.Content.ReadAsStringAsync();
            throw new HttpRequestException($"WebDAV-Upload wurde abgelehnt ({(int)response.StatusCode} {response.ReasonPhrase}). {detail}");
        }
    }
    private static async Task UploadSmbAsync(NasConnectionSettings settings, string localPath, string remoteFolder, IProgress<TransferProgressInfo>? progress)
    {
        // The first segment names the share and the rest become subfolders, so /data/x/y maps to
        // \\server\data\x\y.
        var parts = remoteFolder.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) throw new InvalidOperationException("Kein NAS-Laufwerk ausgewählt.");
        var shareRoot = @"\\" + settings.Server + @"\" + parts[0];
        var target = parts.Length == 1 ? shareRoot : Path.Combine(new[] { shareRoot }.Concat(parts.Skip(1)).ToArray());
        // Connects before creating folders so the share's credentials are in place for the
        // directory and file operations.
        NetworkShareConnector.Connect(shareRoot, settings.Username, settings.Password);
        Directory.CreateDirectory(target);
        await using var input = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, useAsync: true);
        // FileMode.Create overwrites a file of the same name in the target folder.
        await using var output = new FileStream(Path.Combine(target, Path.GetFileName(localPath)), FileMode.Create, FileAccess.Write, FileShare.None, 81920, useAsync: true);
        var buffer = new byte[81920]; long transferred = 0;
        while (await input.ReadAsync(buffer) is var read and > 0)
        {
            await output.WriteAsync(buffer.AsMemory(0, read));
            transferred += read;
            progress?.Report(new TransferProgressInfo(transferred, input.Length));
        }
    }
}
