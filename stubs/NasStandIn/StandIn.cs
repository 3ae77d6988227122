// Stand-in for a Synology NAS's DSM web API (/webapi/entry.cgi) and WebDAV server (PUT), written
// from what NASCom's SynologyClient and TransferFallbackService call. The root folder is the NAS:
// its top-level folders are the shares, and every call works on the files below it.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;

namespace NasStandIn;

public sealed record StandInOptions(string Root, string User, string Password, string? Otp);

public static class StandIn
{
    /// <summary>
    /// DSM answers on the first address, WebDAV on the second; NASCom sends WebDAV over http to
    /// port 5005.
    /// </summary>
    public static WebApplication Build(StandInOptions options, string dsmUrl = "http://127.0.0.1:5000", string webDavUrl = "http://127.0.0.1:5005")
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls(dsmUrl, webDavUrl);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        var nas = new Nas(options with { Root = Path.GetFullPath(options.Root) });
        app.MapMethods("/webapi/entry.cgi", ["GET", "POST"], nas.HandleAsync);
        app.MapPut("/{**path}", nas.PutAsync);
        return app;
    }
}

/// <summary>
/// A DSM error code, answered as {"success":false,"error":{"code":N}}.
/// </summary>
internal sealed class DsmError(int code) : Exception
{
    public int Code { get; } = code;
}

internal sealed class Nas(StandInOptions options)
{
    private readonly ConcurrentDictionary<string, bool> _sessions = new();
    private readonly ConcurrentDictionary<string, bool> _devices = new();
    private readonly ConcurrentDictionary<string, bool> _tasks = new();

    /// <summary>
    /// Parameters come from the query or from the form; an upload sends them both ways.
    /// </summary>
    public async Task<IResult> HandleAsync(HttpRequest request)
    {
        var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
        string P(string name) => request.Query.TryGetValue(name, out var value) ? value.ToString() : form?[name].ToString() ?? "";
        try
        {
            if (P("api") == "SYNO.API.Auth") return Login(P);
            if (!_sessions.ContainsKey(P("_sid"))) throw new DsmError(119);
            return (P("api"), P("method")) switch
            {
                ("SYNO.FileStation.List", "list_share") => Ok(new
                {
                    shares = new DirectoryInfo(options.Root).GetDirectories().OrderBy(share => share.Name, StringComparer.Ordinal)
                        .Select(share => new { name = share.Name, path = "/" + share.Name })
                }),
                ("SYNO.FileStation.List", "list") => List(P("folder_path")),
                ("SYNO.FileStation.Delete", "start") => Start(() => Delete(Paths(P("path")), P("recursive") == "true")),
                // NASCom moves with remove_src=true; the sources go.
                ("SYNO.FileStation.CopyMove", "start") => Start(() => Move(Paths(P("path")), P("dest_folder_path"), P("overwrite") == "true")),
                (_, "status") => _tasks.ContainsKey(P("taskid")) ? Ok(new { finished = true }) : throw new DsmError(599),
                ("SYNO.FileStation.Rename", "rename") => Rename(P("path"), P("name")),
                ("SYNO.FileStation.CreateFolder", "create") => CreateFolder(P("folder_path"), P("name")),
                ("SYNO.FileStation.CheckPermission", "write") => Directory.Exists(Local(P("path"))) ? Ok(new { }) : throw new DsmError(408),
                ("SYNO.FileStation.Upload", "upload") => await UploadAsync(form?.Files["file"], P("path"), P("create_parents") == "true", P("overwrite") == "true"),
                ("SYNO.FileStation.Download", "download") => Download(Paths(P("path"))[0]),
                _ => throw new DsmError(103)
            };
        }
        catch (DsmError error)
        {
            return Results.Json(new { success = false, error = new { code = error.Code } });
        }
    }

    /// <summary>
    /// With a code set at start, a login needs it unless it brings a device id issued here.
    /// </summary>
    private IResult Login(Func<string, string> p)
    {
        if (p("account") != options.User || p("passwd") != options.Password) throw new DsmError(400);
        var device = p("device_id");
        if (!_devices.ContainsKey(device))
        {
            if (options.Otp is not null && p("otp_code") == "") throw new DsmError(403);
            if (options.Otp is not null && p("otp_code") != options.Otp) throw new DsmError(404);
            device = NewId();
            _devices[device] = true;
        }
        var sid = NewId();
        _sessions[sid] = true;
        return Ok(new { sid, synotoken = NewId(), did = device });
    }

    private IResult List(string folder)
    {
        var directory = new DirectoryInfo(Local(folder));
        if (!directory.Exists) throw new DsmError(408);
        return Ok(new
        {
            files = directory.GetFileSystemInfos().OrderBy(item => item.Name, StringComparer.Ordinal).Select(item => new
            {
                name = item.Name,
                path = folder.TrimEnd('/') + "/" + item.Name,
                isdir = item is DirectoryInfo,
                additional = new
                {
                    size = item is FileInfo file ? file.Length : 0,
                    time = new { mtime = new DateTimeOffset(item.LastWriteTimeUtc).ToUnixTimeSeconds() }
                }
            })
        });
    }

    /// <summary>
    /// The work is done at once, so the task it names is finished when its status is asked.
    /// </summary>
    private IResult Start(Action work)
    {
        work();
        var taskid = NewId();
        _tasks[taskid] = true;
        return Ok(new { taskid });
    }

    private void Delete(string[] paths, bool recursive)
    {
        foreach (var local in paths.Select(Local))
        {
            if (Directory.Exists(local)) Directory.Delete(local, recursive);
            else if (File.Exists(local)) File.Delete(local);
            else throw new DsmError(408);
        }
    }

    private void Move(string[] paths, string destination, bool overwrite)
    {
        var folder = Local(destination);
        if (!Directory.Exists(folder)) throw new DsmError(408);
        foreach (var source in paths.Select(Local))
        {
            if (!Path.Exists(source)) throw new DsmError(408);
            var target = Path.Combine(folder, Path.GetFileName(source));
            if (Path.Exists(target) && !overwrite) throw new DsmError(414);
            if (Directory.Exists(target)) Directory.Delete(target, true);
            if (Directory.Exists(source)) Directory.Move(source, target);
            else File.Move(source, target, overwrite);
        }
    }

    private IResult Rename(string path, string name)
    {
        var source = Local(path);
        if (!Path.Exists(source)) throw new DsmError(408);
        var target = Path.Combine(Path.GetDirectoryName(source)!, name);
        if (Path.Exists(target)) throw new DsmError(414);
        if (Directory.Exists(source)) Directory.Move(source, target);
        else File.Move(source, target);
        return Ok(new { });
    }

    private IResult CreateFolder(string parent, string name)
    {
        var target = Path.Combine(Local(parent), name);
        if (!Directory.Exists(Local(parent))) throw new DsmError(408);
        if (Path.Exists(target)) throw new DsmError(414);
        Directory.CreateDirectory(target);
        return Ok(new { });
    }

    private async Task<IResult> UploadAsync(IFormFile? file, string folder, bool createParents, bool overwrite)
    {
        var local = Local(folder);
        if (file is null) throw new DsmError(400);
        if (!Directory.Exists(local) && !createParents) throw new DsmError(408);
        Directory.CreateDirectory(local);
        var target = Path.Combine(local, Path.GetFileName(file.FileName));
        if (File.Exists(target) && !overwrite) throw new DsmError(414);
        await using var output = File.Create(target);
        await file.CopyToAsync(output);
        return Ok(new { });
    }

    private IResult Download(string path) =>
        File.Exists(Local(path))
            ? Results.File(Local(path), "application/octet-stream", Path.GetFileName(path))
            : throw new DsmError(408);

    /// <summary>
    /// WebDAV upload with Basic authentication; the folder must exist, as on a WebDAV server.
    /// </summary>
    public async Task<IResult> PutAsync(HttpContext context, string path)
    {
        var header = context.Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Basic ", StringComparison.Ordinal) ||
            Encoding.UTF8.GetString(Convert.FromBase64String(header[6..])) != $"{options.User}:{options.Password}")
        {
            // The refused body is read first, as a web server does, so the client hears the challenge.
            await context.Request.Body.CopyToAsync(Stream.Null);
            context.Response.Headers.WWWAuthenticate = "Basic realm=\"NAS\"";
            return Results.Unauthorized();
        }
        var target = Local(path);
        if (!Directory.Exists(Path.GetDirectoryName(target))) return Results.Conflict();
        var existed = File.Exists(target);
        await using (var output = File.Create(target)) await context.Request.Body.CopyToAsync(output);
        return existed ? Results.NoContent() : Results.Created();
    }

    /// <summary>
    /// A DSM path such as "/daten/a.txt" lies below the root folder.
    /// </summary>
    private string Local(string path) => Path.Combine([options.Root, .. path.Split('/', StringSplitOptions.RemoveEmptyEntries)]);

    /// <summary>
    /// Paths come as a JSON array, or as one plain path.
    /// </summary>
    private static string[] Paths(string value) => value.StartsWith('[') ? JsonSerializer.Deserialize<string[]>(value) ?? [] : [value];

    private static IResult Ok(object data) => Results.Json(new { success = true, data });

    private static string NewId() => Guid.NewGuid().ToString("N");
}
