/*
 * Builds the entry lists a file pane shows and copies a file or folder into another directory.
 * GetExplorerHomeEntries gives a home view of the standard user folders that exist, followed by
 * every drive. GetEntries lists one folder's visible children, with folders first. CopyAsync picks
 * a folder copy or a single file copy from the source path and reports progress as a fraction from
 * 0 to 1. Entry names come from LocalizationService and icons from FileIconService.
 */
using System.IO;
using NASCom.Models;

namespace NASCom.Services;

public static class FilePaneService
{
    public const string ThisPcPath = "Dieser PC";

    public static IReadOnlyList<FileEntry> GetExplorerHomeEntries()
    {
        var result = new List<FileEntry>();
        AddKnownFolder(result, LocalizationService.T("Documents"), Environment.SpecialFolder.MyDocuments);
        AddKnownFolder(result, LocalizationService.T("Pictures"), Environment.SpecialFolder.MyPictures);
        AddKnownFolder(result, LocalizationService.T("Music"), Environment.SpecialFolder.MyMusic);
        AddKnownFolder(result, LocalizationService.T("Videos"), Environment.SpecialFolder.MyVideos);
        AddKnownFolder(result, LocalizationService.T("DesktopFolder"), Environment.SpecialFolder.DesktopDirectory);
        AddFolderPath(result, LocalizationService.T("DownloadsFolder"), Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads"));

        // Drives are added after the user folders and sorted by name, ignoring case.
        foreach (var drive in DriveInfo.GetDrives().OrderBy(drive => drive.Name, StringComparer.CurrentCultureIgnoreCase))
        {
            // The ready check comes first, so VolumeLabel is only read on a ready drive. A drive
            // "D:\" labelled "Data" is shown as "Data (D:)". A drive that is not ready, or that
            // has a blank label, gets the localized "LocalDisk" text instead.
            var label = drive.IsReady && !string.IsNullOrWhiteSpace(drive.VolumeLabel) ? drive.VolumeLabel : LocalizationService.T("LocalDisk");
            result.Add(new FileEntry
            {
                Name = $"{label} ({drive.Name.TrimEnd('\\')})",
                FullPath = drive.RootDirectory.FullName,
                IsDirectory = true,
                Size = 0,
                Modified = DateTime.MinValue,
                Icon = FileIconService.GetPathIcon(drive.RootDirectory.FullName) ?? FileIconService.GetIcon(drive.Name, true)
            });
        }

        return result;
    }

    public static IReadOnlyList<FileEntry> GetEntries(string path)
    {
        var result = new List<FileEntry>();
        var directory = new DirectoryInfo(path);
        // Sorting by descending "is DirectoryInfo" puts true (folders) before false (files). Names
        // then compare by current culture, ignoring case.
        foreach (var info in directory.EnumerateFileSystemInfos().Where(IsVisibleInExplorer)
                     .OrderByDescending(i => i is DirectoryInfo)
                     .ThenBy(i => i.Name, StringComparer.CurrentCultureIgnoreCase))
        {
            var isDirectory = info is DirectoryInfo;
            // Folders get size 0, and files get their byte length.
            result.Add(new FileEntry
            {
                Name = info.Name,
                FullPath = info.FullName,
                IsDirectory = isDirectory,
                Size = isDirectory ? 0 : ((FileInfo)info).Length,
                Modified = info.LastWriteTime,
                Icon = FileIconService.GetIcon(info.Name, isDirectory)
            });
        }
        return result;
    }

    /// <summary>
    /// The optional child is appended to the special folder path, but the calls here pass none. A
    /// folder that does not exist is skipped silently, so the home view can have fewer entries.
    /// </summary>
    private static void AddKnownFolder(List<FileEntry> result, string name, Environment.SpecialFolder folder, string? child = null)
    {
        var path = Environment.GetFolderPath(folder);
        if (!string.IsNullOrWhiteSpace(child)) path = Path.Combine(path, child);
        if (!Directory.Exists(path)) return;
        result.Add(new FileEntry
        {
            Name = name,
            FullPath = path,
            IsDirectory = true,
            Size = 0,
            Modified = Directory.GetLastWriteTime(path),
            Icon = FileIconService.GetPathIcon(path) ?? FileIconService.GetIcon(name, true)
        });
    }

    /// <summary>
    /// Works like AddKnownFolder but takes an already built path, which is how Downloads is added
    /// from the user profile.
    /// </summary>
    private static void AddFolderPath(List<FileEntry> result, string name, string path)
    {
        if (!Directory.Exists(path)) return;
        result.Add(new FileEntry
        {
            Name = name,
            FullPath = path,
            IsDirectory = true,
            Size = 0,
            Modified = Directory.GetLastWriteTime(path),
            Icon = FileIconService.GetPathIcon(path) ?? FileIconService.GetIcon(name, true)
        });
    }

    /// <summary>
    /// An item is hidden when it carries either the Hidden or the System flag.
    /// </summary>
    private static bool IsVisibleInExplorer(FileSystemInfo info)
    {
        return !info.Attributes.HasFlag(FileAttributes.Hidden) && !info.Attributes.HasFlag(FileAttributes.System);
    }

    public static async Task CopyAsync(string source, string destinationDirectory, IProgress<double>? progress = null)
    {
        // The target keeps the source's last name under the destination. For example, "C:\a\b.txt"
        // copied into "D:\x" becomes "D:\x\b.txt".
        var target = Path.Combine(destinationDirectory, Path.GetFileName(source));
        if (Directory.Exists(source))
        {
            await CopyDirectoryAsync(source, target, progress);
        }
        else
        {
            await CopyFileAsync(source, target, progress);
        }
    }

    private static async Task CopyDirectoryAsync(string source, string target, IProgress<double>? progress)
    {
        // Progress counts files, not bytes. With 3 files it reports 1/3, 2/3, then 1. An empty
        // folder reports nothing, but the target folder is still created, and so is every
        // subfolder, empty ones too.
        Directory.CreateDirectory(target);
        // The whole folder tree is created before any file is copied, so subfolders with no files
        // still appear in the target.
        foreach (var directory in Directory.EnumerateDirectories(source, "*", SearchOption.AllDirectories))
        {
            Directory.CreateDirectory(Path.Combine(target, Path.GetRelativePath(source, directory)));
        }
        var files = Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories).ToArray();
        for (var i = 0; i < files.Length; i++)
        {
            var relative = Path.GetRelativePath(source, files[i]);
            var destination = Path.Combine(target, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
            // The per-file progress is passed as null, so the caller sees only the file-count
            // fractions below.
            await CopyFileAsync(files[i], destination, null);
            progress?.Report((i + 1d) / Math.Max(files.Length, 1));
        }
    }

    private static async Task CopyFileAsync(string source, string target, IProgress<double>? progress)
    {
        // Both streams are asynchronous with 1 MiB buffers. The source stays readable by others,
        // while the target is created or truncated and kept unshared during the write.
        await using var input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read, 1024 * 1024, true);
        await using var output = new FileStream(target, FileMode.Create, FileAccess.Write, FileShare.None, 1024 * 1024, true);
        var buffer = new byte[1024 * 1024];
        long copied = 0;
        int read;
        while ((read = await input.ReadAsync(buffer)) > 0)
        {
            await output.WriteAsync(buffer.AsMemory(0, read));
            copied += read;
            // An empty file never enters the loop, so it reports nothing. A 3 MiB file read in
            // full 1 MiB chunks reports 1/3, 2/3, then 1.
            progress?.Report((double)copied / Math.Max(input.Length, 1));
        }
    }
}
