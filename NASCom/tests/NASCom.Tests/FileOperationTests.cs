/*
 * Tests FilePaneService.CopyAsync and NetworkShareConnector.VerifyAccess against real files in a
 * fresh temporary folder for each test, which Dispose deletes with everything in it.
 */
using NASCom.Services;
using Xunit;

namespace NASCom.Tests;

public sealed class FileOperationTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("nascom-copy-").FullName;

    public void Dispose() => Directory.Delete(_root, recursive: true);

    [Fact]
    public async Task AFolderArrivesWithAllItsFilesAndReportsProgressPerFile()
    {
        var source = Path.Combine(_root, "Fotos");
        Directory.CreateDirectory(Path.Combine(source, "2024", "Sommer"));
        File.WriteAllText(Path.Combine(source, "a.txt"), "eins");
        File.WriteAllText(Path.Combine(source, "2024", "b.txt"), "zwei");
        File.WriteAllText(Path.Combine(source, "2024", "Sommer", "c.txt"), "drei");
        var target = Directory.CreateDirectory(Path.Combine(_root, "Ziel")).FullName;
        var progress = new Reports<double>();

        // Copying a folder creates it by name inside the target, together with its subfolders, so
        // the files land under Ziel\Fotos.
        await FilePaneService.CopyAsync(source, target, progress);

        Assert.Equal("eins", File.ReadAllText(Path.Combine(target, "Fotos", "a.txt")));
        Assert.Equal("zwei", File.ReadAllText(Path.Combine(target, "Fotos", "2024", "b.txt")));
        Assert.Equal("drei", File.ReadAllText(Path.Combine(target, "Fotos", "2024", "Sommer", "c.txt")));
        // Progress comes once per file as the share of files done: three files give one third, two
        // thirds, then one.
        Assert.Equal(new[] { 1d / 3, 2d / 3, 1d }, progress);
    }

    [Fact]
    public async Task AFileReplacesAnExistingOneOfTheSameName()
    {
        var source = Path.Combine(_root, "bericht.txt");
        File.WriteAllText(source, "neu");
        var target = Directory.CreateDirectory(Path.Combine(_root, "Ziel")).FullName;
        // The existing file is longer, so reading back exactly the new text shows it was replaced
        // as a whole and no old tail remains.
        File.WriteAllText(Path.Combine(target, "bericht.txt"), "alt und länger");

        await FilePaneService.CopyAsync(source, target);

        Assert.Equal("neu", File.ReadAllText(Path.Combine(target, "bericht.txt")));
    }

    [Fact]
    public void AMissingShareIsReportedAsNotFound()
    {
        Assert.Throws<DirectoryNotFoundException>(() => NetworkShareConnector.VerifyAccess(Path.Combine(_root, "fehlt")));
    }
}
