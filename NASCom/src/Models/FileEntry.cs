/*
 * Describes one file or folder entry for display, deriving a localized type label and a readable
 * size text from its fields.
 */
using System.IO;

namespace NASCom.Models;

public sealed class FileEntry
{
    public required string Name { get; init; }
    public required string FullPath { get; init; }
    public bool IsDirectory { get; init; }
    public long Size { get; init; }
    public DateTime Modified { get; init; }
    public System.Windows.Media.ImageSource? Icon { get; init; }
    public string Type => IsDirectory
        ? Services.LocalizationService.T("FolderType")
        : string.Format(Services.LocalizationService.T("FileType"), Path.GetExtension(Name).TrimStart('.').ToUpperInvariant());
    public string SizeDisplay => IsDirectory ? "" : FormatSize(Size);

    /// <summary>
    /// Divides by 1024 until the value is under 1024 or the unit is TB; for example 1536 gives 1.5
    /// KB, while 500 stays whole as 500 B.
    /// </summary>
    public static string FormatSize(long bytes)
    {
        string[] units = { "B", "KB", "MB", "GB", "TB" };
        double value = bytes; int i = 0;
        while (value >= 1024 && i < units.Length - 1) { value /= 1024; i++; }
        return i == 0 ? $"{value:0} {units[i]}" : $"{value:0.##} {units[i]}";
    }
}
