/*
 * Produces 16x16 frozen WPF images of Windows shell small icons. GetIcon builds a pseudo-name from
 * the extension and passes file attributes, so the name need not exist on disk. GetPathIcon asks
 * the shell about a real path. Both convert the returned icon handle to a BitmapSource and destroy
 * the handle afterwards.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace NASCom.Services;

public static class FileIconService
{
    /// <summary>
    /// Field order and the fixed string lengths of 260 and 80 set the struct size passed as
    /// cbFileInfo, so they must stay in step with the shell's structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct ShFileInfo
    {
        public IntPtr hIcon;
        public int iIcon; public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)] public string szTypeName;
    }
    private const uint ShgfiIcon = 0x100, ShgfiSmallIcon = 0x1, ShgfiUseFileAttributes = 0x10;
    private const uint FileAttributeDirectory = 0x10, FileAttributeNormal = 0x80;

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, out ShFileInfo psfi, uint cbFileInfo, uint uFlags);
    [DllImport("user32.dll", SetLastError = true)] private static extern bool DestroyIcon(IntPtr hIcon);

    public static ImageSource? GetIcon(string name, bool isDirectory)
    {
        // Examples: "report.PDF" gives ".PDF", "Makefile" gives "file", and any directory gives
        // "folder".
        var pseudo = isDirectory ? "folder" : string.IsNullOrWhiteSpace(Path.GetExtension(name)) ? "file" : Path.GetExtension(name);
        var attrs = isDirectory ? FileAttributeDirectory : FileAttributeNormal;
        var flags = ShgfiIcon | ShgfiSmallIcon | ShgfiUseFileAttributes;
        // A zero return or zero handle means the shell produced no icon, so the caller gets null.
        if (SHGetFileInfo(pseudo, attrs, out var info, (uint)Marshal.SizeOf<ShFileInfo>(), flags) == IntPtr.Zero || info.hIcon == IntPtr.Zero)
            return null;
        try
        {
            // Int32Rect.Empty converts the whole icon, which is then sized to 16 by 16 pixels.
            var source = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(16, 16));
            // Freezing makes the image immutable and usable from threads other than the one that
            // created it.
            source.Freeze();
            return source;
        }
        finally { DestroyIcon(info.hIcon); }
    }

    public static ImageSource? GetPathIcon(string path)
    {
        // Without the use-file-attributes flag the shell inspects the real path, so a path that
        // does not exist yields null.
        if (SHGetFileInfo(path, 0, out var info, (uint)Marshal.SizeOf<ShFileInfo>(), ShgfiIcon | ShgfiSmallIcon) == IntPtr.Zero || info.hIcon == IntPtr.Zero)
            return null;
        try
        {
            var source = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(16, 16));
            source.Freeze();
            return source;
        }
        finally { DestroyIcon(info.hIcon); }
    }
}
