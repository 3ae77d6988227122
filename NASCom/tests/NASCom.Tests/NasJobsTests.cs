/*
 * Runs SynologyClient and TransferFallbackService against a NAS that StandIn serves on loopback.
 * One StandInNas is shared by all tests of NasJobsTests through the class fixture. It creates a
 * root folder holding two shares, daten and archiv, and starts DSM on a free port and WebDAV on
 * port 5005. The tests check each call's effect by reading that root folder directly. Each test
 * gets its own PC-side temp folder, which is deleted after it.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using NASCom.Models;
using NASCom.Services;
using NasStandIn;
using Xunit;

namespace NASCom.Tests;

/// <summary>
/// One NAS stand-in on loopback for all NAS tests, since its WebDAV port is fixed at 5005. It
/// asks for a two-factor code, as a NAS with 2FA does.
/// </summary>
public sealed class StandInNas : IAsyncLifetime
{
    /// <summary>
    /// These are the credentials the server accepts; since Otp is set, a login without a device id
    /// issued by the server must also bring this code.
    /// </summary>
    public const string User = "anna";
    public const string Password = "geheim";
    public const string Otp = "424242";
    private WebApplication? _app;

    /// <summary>
    /// The folder is created when the fixture is constructed and deleted, with everything under it,
    /// in DisposeAsync.
    /// </summary>
    public string Root { get; } = Directory.CreateTempSubdirectory("nascom-nas-").FullName;

    public int Port { get; private set; }

    public async Task InitializeAsync()
    {
        Directory.CreateDirectory(Path.Combine(Root, "daten"));
        Directory.CreateDirectory(Path.Combine(Root, "archiv"));
        // DSM is bound to port 0, so the system picks a free port, while WebDAV must answer on
        // 5005.
        _app = StandIn.Build(new StandInOptions(Root, User, Password, Otp), "http://127.0.0.1:0", "http://127.0.0.1:5005");
        await _app.StartAsync();
        // The DSM port is the bound address whose port is not 5005; if Urls holds :51234 and
        // :5005, Port becomes 51234.
        Port = _app.Urls.Select(url => new Uri(url).Port).First(port => port != 5005);
    }

    public async Task DisposeAsync()
    {
        await _app!.DisposeAsync();
        Directory.Delete(Root, recursive: true);
    }

    /// <summary>
    /// Only the password can be changed, so a refused login can be tested; everything else matches
    /// how the server was built, over plain http.
    /// </summary>
    public NasConnectionSettings Settings(string password = Password) => new()
    {
        Server = "127.0.0.1", Port = Port, UseHttps = false, Username = User, Password = password
    };

    /// <summary>
    /// A session as the program keeps it: from a login, restored with RestoreSession.
    /// </summary>
    public async Task<SynologyClient> SignedInClientAsync()
    {
        // Logs in with a plain GET that carries the two-factor code, so the client starts from a
        // session it did not open itself.
        using var http = new HttpClient();
        using var login = JsonDocument.Parse(await http.GetStringAsync(
            $"http://127.0.0.1:{Port}/webapi/entry.cgi?api=SYNO.API.Auth&version=7&method=login&account={User}&passwd={Password}&otp_code={Otp}"));
        // The sid and synotoken from the answer's data object become the client's session.
        var data = login.RootElement.GetProperty("data");
        var client = new SynologyClient(Settings());
        client.RestoreSession(data.GetProperty("sid").GetString()!, data.GetProperty("synotoken").GetString()!);
        return client;
    }
}

/// <summary>
/// xUnit creates a new instance for each test, so each test has its own _local, and Dispose removes
/// it after that test.
/// </summary>
public sealed class NasJobsTests(StandInNas nas) : IClassFixture<StandInNas>, IDisposable
{
    private readonly string _local = Directory.CreateTempSubdirectory("nascom-pc-").FullName;

    public void Dispose() => Directory.Delete(_local, recursive: true);

    private string LocalFile(string name, int length)
    {
        var path = Path.Combine(_local, name);
        // The bytes run from 0 to 250 and then repeat, so a copy that shifts or drops a byte fails
        // the comparison.
        File.WriteAllBytes(path, Enumerable.Range(0, length).Select(i => (byte)(i % 251)).ToArray());
        return path;
    }

    [Fact]
    public async Task AWrongPasswordIsRefusedAndAMissingCodeAsksForIt()
    {
        using var wrong = new SynologyClient(nas.Settings("falsch"));
        // The account and password are checked before any code, so a wrong password gives 400.
        var refused = await Assert.ThrowsAsync<SynologyApiException>(() => wrong.LoginAndGetSharesAsync(wrong.Settings, ""));
        Assert.Equal("400", refused.Code);

        using var client = new SynologyClient(nas.Settings());
        // With the right password but no code, the server answers 403 to ask for it.
        var otp = await Assert.ThrowsAsync<SynologyApiException>(() => client.LoginAndGetSharesAsync(client.Settings, ""));
        Assert.Equal("403", otp.Code);
    }

    [Fact]
    public async Task AnUploadGoesThroughFileStation()
    {
        var file = LocalFile("upload.bin", 300_000);
        using var client = await nas.SignedInClientAsync();
        var progress = new Reports<TransferProgressInfo>();

        var method = await TransferFallbackService.UploadAsync(client, file, "/daten", progress);

        Assert.Equal("FileStation", method);
        Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(nas.Root, "daten", "upload.bin")));
        // The last report covers all 300,000 of the 300,000 bytes.
        Assert.Equal(new TransferProgressInfo(300_000, 300_000), progress[^1]);
    }

    [Fact]
    public async Task WhenFileStationFailsWebDavTakesTheFileAndIsPreferredFromThenOn()
    {
        var file = LocalFile("webdav.bin", 5000);
        using var client = new SynologyClient(nas.Settings());
        // The server never issued this session id, so it answers every FileStation call with error
        // 119 and the upload must fall back.
        client.RestoreSession("abgelaufen", "");

        var method = await TransferFallbackService.UploadAsync(client, file, "/daten");

        Assert.Equal("WebDAV", method);
        // The route that succeeded is stored in the client's settings.
        Assert.Equal("WebDAV", client.Settings.PreferredTransferMethod);
        Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(nas.Root, "daten", "webdav.bin")));
    }

    [Fact]
    public async Task AnUploadThatLastsLongerThanHalfAMinuteIsNotCutOff()
    {
        var viaFileStation = LocalFile("langsam.bin", 1_000_000);
        var viaWebDav = LocalFile("langsam-webdav.bin", 1_000_000);
        using var fileStation = await nas.SignedInClientAsync();
        using var webDav = await nas.SignedInClientAsync();
        // The first client keeps the default order, while the second is set to prefer WebDAV.
        webDav.Settings.PreferredTransferMethod = "WebDAV";

        // Both uploads run at once, and Paced holds each one back so its last byte goes out after
        // 32 seconds, beyond half a minute.
        var methods = await Task.WhenAll(
            TransferFallbackService.UploadAsync(fileStation, viaFileStation, "/daten", new Paced(TimeSpan.FromSeconds(32))),
            TransferFallbackService.UploadAsync(webDav, viaWebDav, "/daten", new Paced(TimeSpan.FromSeconds(32))));

        // Task.WhenAll returns the results in the order the tasks were passed.
        Assert.Equal(["FileStation", "WebDAV"], methods);
        Assert.Equal(File.ReadAllBytes(viaWebDav), File.ReadAllBytes(Path.Combine(nas.Root, "daten", "langsam-webdav.bin")));
    }

    [Fact]
    public async Task ADownloadArrivesOnceAndNeverOverwrites()
    {
        // "vom NAS" is 7 bytes; the NAS copy is then changed, so a second download that overwrote
        // the file would leave the new text.
        File.WriteAllText(Path.Combine(nas.Root, "daten", "liste.txt"), "vom NAS");
        using var client = await nas.SignedInClientAsync();
        var progress = new Reports<TransferProgressInfo>();

        await client.DownloadFileAsync("/daten/liste.txt", _local, progress);
        File.WriteAllText(Path.Combine(nas.Root, "daten", "liste.txt"), "geändert");
        // The local file already exists, so the second download throws IOException instead of
        // replacing it.
        await Assert.ThrowsAsync<IOException>(() => client.DownloadFileAsync("/daten/liste.txt", _local));

        Assert.Equal("vom NAS", File.ReadAllText(Path.Combine(_local, "liste.txt")));
        Assert.Equal(7, progress[^1].BytesTransferred);
    }

    [Fact]
    public async Task FoldersAreCreatedRenamedMovedAndDeletedOnTheNas()
    {
        using var client = await nas.SignedInClientAsync();

        await client.CreateFolderAsync("/daten", "neu");
        Assert.True(Directory.Exists(Path.Combine(nas.Root, "daten", "neu")));

        // A file is put inside first, so the rename and the move are shown to carry the folder's
        // contents with them.
        File.WriteAllText(Path.Combine(nas.Root, "daten", "neu", "inhalt.txt"), "x");
        await client.RenameAsync("/daten/neu", "projekt");
        Assert.True(File.Exists(Path.Combine(nas.Root, "daten", "projekt", "inhalt.txt")));

        await client.MoveAsync([new FileEntry { Name = "projekt", FullPath = "/daten/projekt", IsDirectory = true }], "/archiv");
        Assert.False(Directory.Exists(Path.Combine(nas.Root, "daten", "projekt")));
        Assert.True(File.Exists(Path.Combine(nas.Root, "archiv", "projekt", "inhalt.txt")));

        await client.DeleteAsync([new FileEntry { Name = "projekt", FullPath = "/archiv/projekt", IsDirectory = true }]);
        Assert.False(Directory.Exists(Path.Combine(nas.Root, "archiv", "projekt")));
    }

    [Fact]
    public async Task AClientWithoutASessionSendsNothing()
    {
        // Nothing listens on the discard port, so a request that was sent would fail otherwise.
        using var client = new SynologyClient(new NasConnectionSettings { Server = "127.0.0.1", Port = 9, UseHttps = false });

        // The expected exception is InvalidOperationException, not a connection failure, which
        // shows the client refused before sending anything.
        await Assert.ThrowsAsync<InvalidOperationException>(() => client.ListFolderAsync("/daten"));
    }
}
