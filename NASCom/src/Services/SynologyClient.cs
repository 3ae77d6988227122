/*
 * Talks to the NAS's entry.cgi web API on behalf of the app. It logs in to get a session id and an
 * optional token, then lists shares and folders, deletes, renames, creates and moves entries, and
 * uploads and downloads files. The session id and token are shared state set by
 * LoginAndGetSharesAsync or RestoreSession, and one of these must run first because every other
 * public operation starts with EnsureSession. Simple calls go through GetAsync, transfers send
 * their own requests, and each JSON answer is checked by EnsureSuccess. Delete and move start
 * server-side tasks that WaitForTaskAsync polls until they finish.
 */
using System.IO;
using System.Net.Http;
using System.Net;
using System.Text.Json;
using NASCom.Models;
using System.Diagnostics;

namespace NASCom.Services;

public sealed class SynologyClient : IDisposable
{
    /// <summary>
    /// Per-call limit applied through a CancellationTokenSource, because the HttpClient itself
    /// never times out; the download passes it only to the request that waits for the response
    /// headers.
    /// </summary>
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);
    private readonly HttpClient _httpClient;
    private readonly string _baseUrl;
    /// <summary>
    /// Null until a login or RestoreSession sets it; EnsureSession treats null or blank as "not
    /// connected".
    /// </summary>
    private string? _sid;
    /// <summary>
    /// Optional; when present, GetAsync and the transfer URLs add it as SynoToken to every request
    /// except login.
    /// </summary>
    private string? _synoToken;

    /// <summary>
    /// Exposes an empty string instead of null, so a caller can store the pair and later hand it
    /// back to RestoreSession.
    /// </summary>
    public string SessionId => _sid ?? "";

    public string SynoToken => _synoToken ?? "";

    public NasConnectionSettings Settings { get; }

    /// <summary>
    /// Filled from the login answer's "did", or kept as the settings value; a caller can store it
    /// so the next login sends it as device_id.
    /// </summary>
    public string DeviceId { get; private set; } = "";

    public SynologyClient(NasConnectionSettings settings)
    {
        Settings = settings;
        _baseUrl = $"{(settings.UseHttps ? "https" : "http")}://{settings.Server.Trim().TrimEnd('/')}:{settings.Port}/webapi/entry.cgi";
        // The cookie container keeps any cookies the server sets at login, so later requests
        // through this client send them back.
        HttpClientHandler handler = new HttpClientHandler
        {
            CookieContainer = new CookieContainer(),
            UseCookies = true
        };
        if (settings.AcceptUntrustedCertificate)
        {
            // Accepts any server certificate when the setting is on; the curl upload path mirrors
            // this with -k.
            handler.ServerCertificateCustomValidationCallback = (_, _, _, _) => true;
        }

        // An upload's request lasts as long as its file takes to send; calls that wait for an answer
        // set their own time limit.
        _httpClient = new HttpClient(handler)
        {
            Timeout = Timeout.InfiniteTimeSpan
        };
    }

    /// <summary>
    /// The credentials come from the settings argument, not the Settings property. GetAsync drops
    /// blank values, so an empty OTP code or device id is simply not sent. The share list is
    /// fetched straight away, which also confirms the new session works.
    /// </summary>
    public async Task<IReadOnlyList<FileEntry>> LoginAndGetSharesAsync(NasConnectionSettings settings, string otpCode)
    {
        using JsonDocument auth = await GetAsync(new Dictionary<string, string>
        {
            ["api"] = "SYNO.API.Auth",
            ["version"] = "7",
            ["method"] = "login",
            ["account"] = settings.Username,
            ["passwd"] = settings.Password,
            ["session"] = "FileStation",
            ["format"] = "sid",
            ["otp_code"] = otpCode,
            ["enable_syno_token"] = "yes",
            ["enable_device_token"] = "yes",
            ["device_name"] = "NASCom",
            ["device_id"] = settings.DeviceId
        });
        // The flag selects the login-specific code table, where the same numbers mean different
        // things than for file operations.
        EnsureSuccess(auth, "Die Anmeldung bei DSM wurde abgelehnt", authenticationRequest: true);

        JsonElement data = auth.RootElement.GetProperty("data");
        // Missing properties leave null here; a null sid is rejected below even though the server
        // reported success.
        _sid = data.TryGetProperty("sid", out JsonElement sid) ? sid.GetString() : null;
        _synoToken = data.TryGetProperty("synotoken", out JsonElement synoToken) ? synoToken.GetString() : null;
        // Falls back to the settings value both when "did" is absent and when it is JSON null.
        DeviceId = data.TryGetProperty("did", out JsonElement did) ? did.GetString() ?? settings.DeviceId : settings.DeviceId;
        if (string.IsNullOrWhiteSpace(_sid))
        {
            throw new InvalidOperationException("DSM hat keine gültige Sitzung erstellt.");
        }

        return await GetSharesAsync();
    }

    /// <summary>
    /// Only stores the values without contacting the server; an expired session shows up at the
    /// next call as error code 106 or 119 through EnsureSuccess. An empty sessionId makes every
    /// later operation throw in EnsureSession.
    /// </summary>
    public void RestoreSession(string sessionId, string synoToken)
    {
        _sid = sessionId;
        _synoToken = synoToken;
    }

    public async Task<IReadOnlyList<FileEntry>> GetSharesAsync()
    {
        EnsureSession();
        using JsonDocument shares = await GetAsync(new Dictionary<string, string>
        {
            ["api"] = "SYNO.FileStation.List",
            ["version"] = "2",
            ["method"] = "list_share",
            ["_sid"] = _sid!
        });
        EnsureSuccess(shares, "File Station ist nicht verfügbar. Prüfen Sie in DSM die Berechtigung für File Station.");
        // Shares are always directories with size 0 and DateTime.MinValue as time; "name" and
        // "path" are required, and GetProperty throws if either is missing.
        return shares.RootElement.GetProperty("data").GetProperty("shares").EnumerateArray().Select(share => new FileEntry
        {
            Name = share.GetProperty("name").GetString() ?? "",
            FullPath = share.GetProperty("path").GetString() ?? "",
            IsDirectory = true,
            Size = 0,
            Modified = DateTime.MinValue,
            Icon = FileIconService.GetIcon(share.GetProperty("name").GetString() ?? "", true)
        }).ToArray();
    }

    /// <summary>
    /// Asks for size and time as extra fields, which puts them under "additional" where TryGetLong
    /// looks for them.
    /// </summary>
    public async Task<IReadOnlyList<FileEntry>> ListFolderAsync(string folderPath)
    {
        EnsureSession();
        using JsonDocument list = await GetAsync(new Dictionary<string, string>
        {
            ["api"] = "SYNO.FileStation.List",
            ["version"] = "2",
            ["method"] = "list",
            ["folder_path"] = folderPath,
            ["additional"] = "[\"size\",\"time\"]",
            ["_sid"] = _sid!
        });
        EnsureSuccess(list, "Der NAS-Ordner konnte nicht gelesen werden");
        // An answer without a "files" array is treated as an empty folder rather than as an error.
        if (!list.RootElement.GetProperty("data").TryGetProperty("files", out JsonElement files))
        {
            return Array.Empty<FileEntry>();
        }

        return files.EnumerateArray().Select(file => new FileEntry
        {
            Name = file.GetProperty("name").GetString() ?? "",
            FullPath = file.GetProperty("path").GetString() ?? "",
            IsDirectory = file.GetProperty("isdir").GetBoolean(),
            Size = TryGetLong(file, "additional", "size"),
            Modified = DateTimeOffset.FromUnixTimeSeconds(TryGetLong(file, "additional", "time", "mtime")).LocalDateTime,
            Icon = FileIconService.GetIcon(file.GetProperty("name").GetString() ?? "", file.GetProperty("isdir").GetBoolean())
        }).ToArray();
    }

    public async Task DeleteAsync(IEnumerable<FileEntry> entries)
    {
        EnsureSession();
        // The sequence is enumerated once here. An empty list returns without a request, but only
        // after EnsureSession, so it still throws without a session.
        var paths = entries.Select(entry => entry.FullPath).ToArray();
        if (paths.Length == 0)
        {
            return;
        }

        using JsonDocument delete = await GetAsync(new Dictionary<string, string>
        {
            ["api"] = "SYNO.FileStation.Delete",
            ["version"] = "2",
            ["method"] = "start",
            ["path"] = JsonSerializer.Serialize(paths),
            ["recursive"] = "true",
            ["_sid"] = _sid!
        });
        EnsureSuccess(delete, "Löschen auf dem NAS fehlgeschlagen");
        // If the answer carries no task id the method returns at once; otherwise it blocks until
        // the server reports the task finished.
        if (delete.RootElement.TryGetProperty("data", out JsonElement data) && data.TryGetProperty("taskid", out JsonElement taskId))
        {
            await WaitForTaskAsync("SYNO.FileStation.Delete", taskId.GetString() ?? "", "2");
        }
    }

    /// <summary>
    /// newName is only the new name, not a path; the entry stays in its folder.
    /// </summary>
    public async Task RenameAsync(string path, string newName)
    {
        EnsureSession();
        using JsonDocument rename = await GetAsync(new Dictionary<string, string>
        {
            ["api"] = "SYNO.FileStation.Rename",
            ["version"] = "2",
            ["method"] = "rename",
            ["path"] = path,
            ["name"] = newName,
            ["_sid"] = _sid!
        });
        EnsureSuccess(rename, "Umbenennen auf dem NAS fehlgeschlagen");
    }

    public async Task CreateFolderAsync(string parentPath, string name)
    {
        EnsureSession();
        using JsonDocument create = await GetAsync(new Dictionary<string, string>
        {
            ["api"] = "SYNO.FileStation.CreateFolder",
            ["version"] = "2",
            ["method"] = "create",
            ["folder_path"] = parentPath,
            ["name"] = name,
            ["force_parent"] = "false",
            ["_sid"] = _sid!
        });
        EnsureSuccess(create, "Ordner konnte auf dem NAS nicht erstellt werden");
    }

    /// <summary>
    /// remove_src turns the copy into a move, and overwrite replaces same-named entries at the
    /// destination; version 3 is passed on to the status polling as well.
    /// </summary>
    public async Task MoveAsync(IEnumerable<FileEntry> entries, string destinationFolderPath)
    {
        EnsureSession();
        var paths = entries.Select(entry => entry.FullPath).ToArray();
        if (paths.Length == 0)
        {
            return;
        }

        using JsonDocument move = await GetAsync(new Dictionary<string, string>
        {
            ["api"] = "SYNO.FileStation.CopyMove",
            ["version"] = "3",
            ["method"] = "start",
            ["path"] = JsonSerializer.Serialize(paths),
            ["dest_folder_path"] = destinationFolderPath,
            ["remove_src"] = "true",
            ["overwrite"] = "true",
            ["_sid"] = _sid!
        });
        EnsureSuccess(move, "Verschieben auf dem NAS fehlgeschlagen");
        if (move.RootElement.TryGetProperty("data", out JsonElement data) && data.TryGetProperty("taskid", out JsonElement taskId))
        {
            await WaitForTaskAsync("SYNO.FileStation.CopyMove", taskId.GetString() ?? "", "3");
        }
    }

    public async Task UploadFileAsync(string localPath, string remoteFolder, IProgress<TransferProgressInfo>? progress = null)
    {
        EnsureSession();
        // Checks write permission first, so a refusal throws before any upload attempt and is not
        // retried.
        await EnsureWritePermissionAsync(remoteFolder, Path.GetFileName(localPath));
        var errors = new List<string>();
        // QuerySid puts api, method and session id in the URL, FormSid puts them in form fields,
        // FormSidWithToken also sends the token as a field and header, and CurlExe runs an
        // external curl.exe. They are tried in this order until one succeeds.
        string[] variants = { "QuerySid", "FormSid", "FormSidWithToken", "CurlExe" };
        foreach (string variant in variants)
        {
            try
            {
                if (variant == "CurlExe")
                {
                    await UploadFileWithCurlAsync(localPath, remoteFolder);
                    return;
                }
                using MultipartFormDataContent form = CreateUploadForm(localPath, remoteFolder, variant, progress);
                // Only QuerySid carries the parameters in the URL; the form variants post to the
                // bare base URL and put them in the body instead.
                string url = variant == "QuerySid"
                    ? $"{_baseUrl}?api=SYNO.FileStation.Upload&version=2&method=upload&_sid={Uri.EscapeDataString(_sid!)}{SynoTokenQuery()}"
                    : _baseUrl;
                using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url) { Content = form };
                if (variant == "FormSidWithToken" && !string.IsNullOrWhiteSpace(_synoToken))
                {
                    request.Headers.TryAddWithoutValidation("X-SYNO-TOKEN", _synoToken);
                }
                using HttpResponseMessage response = await _httpClient.SendAsync(request);
                // A non-success HTTP status throws here and, like any other failure, is caught
                // below so the next variant is tried.
                response.EnsureSuccessStatusCode();
                using JsonDocument uploaded = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
                EnsureSuccess(uploaded, $"Upload von {Path.GetFileName(localPath)} fehlgeschlagen");
                return;
            }
            catch (Exception ex)
            {
                // Catches everything, including an API rejection from EnsureSuccess, so every
                // variant is tried before one combined exception lists each variant's error on its
                // own line.
                errors.Add($"{variant}: {ex.Message}");
            }
        }
        throw new InvalidOperationException($"Upload von {Path.GetFileName(localPath)} fehlgeschlagen\n\n{string.Join("\n", errors)}");
    }

    /// <summary>
    /// Uses the same URL as QuerySid. ArgumentList passes each argument separately, so paths with
    /// spaces need no quoting.
    /// </summary>
    private async Task UploadFileWithCurlAsync(string localPath, string remoteFolder)
    {
        string url = $"{_baseUrl}?api=SYNO.FileStation.Upload&version=2&method=upload&_sid={Uri.EscapeDataString(_sid!)}{SynoTokenQuery()}";
        using var process = new Process();
        process.StartInfo = new ProcessStartInfo
        {
            FileName = "curl.exe",
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            CreateNoWindow = true
        };
        if (Settings.AcceptUntrustedCertificate)
        {
            process.StartInfo.ArgumentList.Add("-k");
        }
        process.StartInfo.ArgumentList.Add("-sS");
        process.StartInfo.ArgumentList.Add("-X");
        process.StartInfo.ArgumentList.Add("POST");
        // --form-string sends the folder literally, so a value starting with @ or < is not read as
        // a file name; -F file=@ attaches the local file.
        process.StartInfo.ArgumentList.Add("--form-string");
        process.StartInfo.ArgumentList.Add($"path={remoteFolder}");
        process.StartInfo.ArgumentList.Add("-F");
        process.StartInfo.ArgumentList.Add("create_parents=true");
        process.StartInfo.ArgumentList.Add("-F");
        process.StartInfo.ArgumentList.Add("overwrite=true");
        process.StartInfo.ArgumentList.Add("-F");
        process.StartInfo.ArgumentList.Add($"file=@{localPath}");
        process.StartInfo.ArgumentList.Add(url);
        process.Start();
        // Both pipes are read while the process runs, so a full output buffer cannot stall curl
        // before it exits.
        var outputTask = process.StandardOutput.ReadToEndAsync();
        var errorTask = process.StandardError.ReadToEndAsync();
        // Five minutes here is separate from RequestTimeout, and the process is killed before the
        // timeout is reported.
        if (!await WaitForExitAsync(process, TimeSpan.FromMinutes(5)))
        {
            // Kill can throw if curl exited in the meantime; that is ignored so the timeout
            // exception is the one raised.
            try { process.Kill(); } catch { }
            throw new TimeoutException("curl.exe hat den Upload nicht innerhalb von 5 Minuten beendet.");
        }
        string output = await outputTask;
        string error = await errorTask;
        if (process.ExitCode != 0)
        {
            // A non-zero exit code reports curl's stderr text; a zero exit with empty output is
            // treated as failure too.
            throw new InvalidOperationException($"curl.exe wurde mit Code {process.ExitCode} beendet. {error}");
        }
        if (string.IsNullOrWhiteSpace(output))
        {
            throw new InvalidOperationException("curl.exe hat keine DSM-Antwort geliefert.");
        }
        using JsonDocument uploaded = JsonDocument.Parse(output);
        EnsureSuccess(uploaded, $"Upload von {Path.GetFileName(localPath)} fehlgeschlagen");
    }

    /// <summary>
    /// Returns false instead of throwing when the limit passes; the process keeps running, so the
    /// caller has to kill it.
    /// </summary>
    private static async Task<bool> WaitForExitAsync(Process process, TimeSpan timeout)
    {
        using var cts = new CancellationTokenSource(timeout);
        try
        {
            await process.WaitForExitAsync(cts.Token);
            return true;
        }
        catch (OperationCanceledException)
        {
            return false;
        }
    }

    /// <summary>
    /// Returns nothing on success and throws SynologyApiException when the server refuses;
    /// overwrite is allowed, so an existing file of that name is no reason to refuse.
    /// </summary>
    public async Task EnsureWritePermissionAsync(string folderPath, string fileName)
    {
        EnsureSession();
        using JsonDocument permission = await GetAsync(new Dictionary<string, string>
        {
            ["api"] = "SYNO.FileStation.CheckPermission",
            ["version"] = "3",
            ["method"] = "write",
            ["path"] = folderPath,
            ["filename"] = fileName,
            ["overwrite"] = "true",
            ["create_only"] = "false",
            ["_sid"] = _sid!
        });
        EnsureSuccess(permission, "DSM verweigert Schreibzugriff auf diesen NAS-Ordner");
    }

    /// <summary>
    /// Refuses to overwrite a local file, streams into a hidden temporary file in the same folder,
    /// and gives it the final name only once the whole body has been written.
    /// </summary>
    public async Task DownloadFileAsync(string remotePath, string localFolder, IProgress<TransferProgressInfo>? progress = null)
    {
        EnsureSession();
        Directory.CreateDirectory(localFolder);
        // "/share/a/b.txt" gives "b.txt"; a path ending in a slash gives an empty name and is
        // rejected.
        string fileName = Path.GetFileName(remotePath);
        if (string.IsNullOrWhiteSpace(fileName))
        {
            throw new InvalidOperationException("Der NAS-Pfad enthält keinen gültigen Dateinamen.");
        }

        string target = Path.Combine(localFolder, fileName);
        if (File.Exists(target))
        {
            throw new IOException($"Die lokale Datei \"{fileName}\" ist bereits vorhanden. Sie wurde nicht überschrieben.");
        }

        // The path is sent as a one-element JSON array, URL-escaped as a whole.
        string path = Uri.EscapeDataString(JsonSerializer.Serialize(new[] { remotePath }));
        string query = $"api=SYNO.FileStation.Download&version=2&method=download&path={path}&mode=download&_sid={Uri.EscapeDataString(_sid!)}{SynoTokenQuery()}";
        using var timeout = new CancellationTokenSource(RequestTimeout);
        using HttpResponseMessage response = await _httpClient.GetAsync($"{_baseUrl}?{query}", HttpCompletionOption.ResponseHeadersRead, timeout.Token);
        response.EnsureSuccessStatusCode();
        // A JSON body means the server answered with a status object instead of the file.
        // EnsureSuccess throws with the error code; if the object claims success anyway, there is
        // still no file, so this throws too.
        if (response.Content.Headers.ContentType?.MediaType?.Contains("json", StringComparison.OrdinalIgnoreCase) == true)
        {
            using JsonDocument error = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
            EnsureSuccess(error, $"Download von {fileName} fehlgeschlagen");
            throw new InvalidOperationException($"DSM hat für \"{fileName}\" keine Datei geliefert.");
        }

        // The "N" format gives 32 hex digits without dashes, so parallel downloads of the same
        // name cannot clash; the leading dot marks the file as hidden on systems that use that
        // rule.
        string temporary = Path.Combine(localFolder, $".{fileName}.{Guid.NewGuid():N}.nascom-download");
        try
        {
            // Without a Content-Length header the total is reported as 0 while the transferred
            // count still grows.
            long totalBytes = response.Content.Headers.ContentLength ?? 0;
            await using (Stream input = await response.Content.ReadAsStreamAsync())
            await using (FileStream output = new FileStream(
                temporary,
                FileMode.CreateNew,
                FileAccess.Write,
                FileShare.None,
                81920,
                useAsync: true))
            {
                byte[] buffer = new byte[81920];
                long transferred = 0;
                int read;
                while ((read = await input.ReadAsync(buffer)) > 0)
                {
                    await output.WriteAsync(buffer.AsMemory(0, read));
                    transferred += read;
                    progress?.Report(new TransferProgressInfo(transferred, totalBytes));
                }
            }
            // overwrite false makes a file that appeared at the target during the download cause
            // an IOException, which the catch below turns into cleanup and rethrow.
            File.Move(temporary, target, overwrite: false);
        }
        catch
        {
            // Any failure, including a failed move, deletes the partial file; errors while
            // deleting are ignored so the original exception propagates.
            try { File.Delete(temporary); } catch { }
            throw;
        }
    }

    /// <summary>
    /// The file stream is handed to the form, so it is closed when the caller disposes the form;
    /// ProgressReadStream gets the file length for its progress totals.
    /// </summary>
    private MultipartFormDataContent CreateUploadForm(string localPath, string remoteFolder, string variant, IProgress<TransferProgressInfo>? progress)
    {
        var form = new MultipartFormDataContent();
        // The QuerySid variant already carries these values in the URL, so only the other variants
        // put them in the body.
        if (variant != "QuerySid")
        {
            form.Add(new StringContent("SYNO.FileStation.Upload"), "api");
            form.Add(new StringContent("2"), "version");
            form.Add(new StringContent("upload"), "method");
            form.Add(new StringContent(_sid!), "_sid");
        }
        form.Add(new StringContent(remoteFolder), "path");
        form.Add(new StringContent("true"), "create_parents");
        form.Add(new StringContent("true"), "overwrite");
        if (variant == "FormSidWithToken" && !string.IsNullOrWhiteSpace(_synoToken))
        {
            form.Add(new StringContent(_synoToken), "SynoToken");
        }
        var file = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, useAsync: true);
        var content = new StreamContent(new ProgressReadStream(file, file.Length, progress));
        content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
        form.Add(content, "file", Path.GetFileName(localPath));
        return form;
    }

    /// <summary>
    /// Only checks that a session id is present locally; whether the server still accepts it is
    /// known only from its answer.
    /// </summary>
    private void EnsureSession()
    {
        if (string.IsNullOrWhiteSpace(_sid))
        {
            throw new InvalidOperationException("Die DSM-Sitzung ist nicht mehr gültig.");
        }
    }

    /// <summary>
    /// Walks the nested properties in order, e.g. {"additional":{"size":4096}} with
    /// ("additional","size") gives 4096; any missing step, non-number or value outside long gives
    /// 0.
    /// </summary>
    private static long TryGetLong(JsonElement item, params string[] path)
    {
        foreach (string property in path)
        {
            if (!item.TryGetProperty(property, out item))
            {
                return 0;
            }
        }
        return item.ValueKind == JsonValueKind.Number && item.TryGetInt64(out long value) ? value : 0;
    }

    /// <summary>
    /// Adds the token to every non-login call that lacks one, writing it into the caller's
    /// dictionary. Blank values are left out of the query, and keys and values are URL-escaped. The
    /// 30-second limit covers both the request and reading the body, and the caller owns and
    /// disposes the returned document.
    /// </summary>
    private async Task<JsonDocument> GetAsync(Dictionary<string, string> parameters)
    {
        if (!parameters.ContainsKey("SynoToken") && !string.Equals(parameters.GetValueOrDefault("api"), "SYNO.API.Auth", StringComparison.Ordinal) && !string.IsNullOrWhiteSpace(_synoToken))
        {
            parameters["SynoToken"] = _synoToken;
        }
        string query = string.Join("&", parameters
            .Where(pair => !string.IsNullOrWhiteSpace(pair.Value))
            .Select(pair => $"{Uri.EscapeDataString(pair.Key)}={Uri.EscapeDataString(pair.Value)}"));
        using var timeout = new CancellationTokenSource(RequestTimeout);
        using HttpResponseMessage response = await _httpClient.GetAsync($"{_baseUrl}?{query}", timeout.Token);
        // A non-success HTTP status throws HttpRequestException before any JSON is parsed.
        response.EnsureSuccessStatusCode();
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync(timeout.Token));
    }

    private string SynoTokenQuery()
    {
        // Gives either nothing or "&SynoToken=…", ready to append to a URL that already has a
        // query string.
        return string.IsNullOrWhiteSpace(_synoToken) ? "" : $"&SynoToken={Uri.EscapeDataString(_synoToken)}";
    }

    private async Task WaitForTaskAsync(string api, string taskId, string version)
    {
        // A blank task id means there is nothing to wait for.
        if (string.IsNullOrWhiteSpace(taskId))
        {
            return;
        }

        while (true)
        {
            // The 250 ms pause comes before each status request, so the first check happens 250 ms
            // after the task starts; each poll has its own 30-second limit.
            await Task.Delay(250);
            using JsonDocument status = await GetAsync(new Dictionary<string, string>
            {
                ["api"] = api,
                ["version"] = version,
                ["method"] = "status",
                ["taskid"] = taskId,
                ["_sid"] = _sid!
            });
            EnsureSuccess(status, "NAS-Dateioperation konnte nicht abgeschlossen werden");
            // An answer without "data" ends the wait, and so does "finished" being true; an error
            // answer throws out of the loop.
            if (!status.RootElement.TryGetProperty("data", out JsonElement data))
            {
                return;
            }
            if (data.TryGetProperty("finished", out JsonElement finished) && finished.GetBoolean())
            {
                return;
            }
        }
    }

    /// <summary>
    /// "success" must be present and true. Otherwise the numeric error code, or "unbekannt" when
    /// there is none, picks a German description. For example, a file operation answering
    /// {"success":false,"error":{"code":408}} throws with the "not found" text and code "408".
    /// </summary>
    private static void EnsureSuccess(JsonDocument document, string message, bool authenticationRequest = false)
    {
        bool success = document.RootElement.TryGetProperty("success", out JsonElement successValue) && successValue.GetBoolean();
        if (success)
        {
            return;
        }

        string code = document.RootElement.TryGetProperty("error", out JsonElement error) &&
            error.TryGetProperty("code", out JsonElement codeValue)
                ? codeValue.GetInt32().ToString()
                : "unbekannt";
        // The login table and the file-operation table give 400 to 407 different meanings; 105,
        // 106, 107 and 119 are session errors and read the same in both.
        string description = authenticationRequest
            ? code switch
            {
                "400" => "Benutzername oder Kennwort ist falsch.",
                "401" => "Das DSM-Konto ist deaktiviert.",
                "402" => "Das Konto hat keine Berechtigung für diesen Dienst.",
                "403" or "406" => "DSM verlangt einen Zwei-Faktor-Code.",
                "404" => "Der eingegebene Zwei-Faktor-Code wurde von DSM abgelehnt.",
                "407" => "Die IP-Adresse wurde von DSM wegen zu vieler Fehlversuche gesperrt.",
                "105" => "Die DSM-Sitzung hat keine Berechtigung für diesen Dienst.",
                "106" => "Die DSM-Sitzung ist abgelaufen.",
                "107" => "Die DSM-Sitzung wurde durch eine weitere Anmeldung beendet.",
                "119" => "DSM hat die Sitzung nicht erkannt. Bitte stellen Sie die Verbindung erneut her.",
                _ => $"DSM-Fehlercode: {code}."
            }
            : code switch
            {
                "400" => "DSM hat einen ungültigen Parameter für die Dateioperation gemeldet.",
                "401" => "DSM hat einen unbekannten Fehler bei der Dateioperation gemeldet.",
                "402" => "Das NAS ist momentan ausgelastet.",
                "403" => "Der Benutzer ist für diese Dateioperation ungültig.",
                "407" => "Die Dateioperation ist für dieses Konto oder diesen Pfad nicht erlaubt.",
                "408" => "Die Datei oder der Ordner wurde auf dem NAS nicht gefunden.",
                "409" => "Das Dateisystem unterstützt diese Operation nicht.",
                "411" => "Das Ziel-Dateisystem ist schreibgeschützt.",
                "414" => "Die Datei oder der Ordner ist bereits vorhanden.",
                "415" => "Das Speicherkontingent des Benutzers ist ausgeschöpft.",
                "416" => "Auf dem NAS ist nicht genügend Speicherplatz verfügbar.",
                "417" => "DSM hat einen Ein-/Ausgabefehler gemeldet.",
                "418" or "419" => "Der Datei- oder Ordnername ist ungültig.",
                "105" => "Die DSM-Sitzung hat keine Berechtigung für diesen Dienst.",
                "106" => "Die DSM-Sitzung ist abgelaufen.",
                "107" => "Die DSM-Sitzung wurde durch eine weitere Anmeldung beendet.",
                "119" => "DSM hat die Sitzung nicht erkannt. Bitte stellen Sie die Verbindung erneut her.",
                _ => $"DSM-Fehlercode: {code}."
            };
        // The code string travels on the exception, so callers can react to a specific code
        // without parsing the message.
        throw new SynologyApiException($"{message}\n\n{description}", code);
    }

    public void Dispose()
    {
        // The HttpClient was built over the handler with the default constructor, so this also
        // disposes the handler and its cookie container; the client cannot send requests after
        // this.
        _httpClient.Dispose();
    }
}
