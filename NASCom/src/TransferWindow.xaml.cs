using System.Diagnostics;
using System.Windows;
using NASCom.Models;
using NASCom.Services;

namespace NASCom;

/// <summary>
/// Shows the file being transferred, its place in the batch, and the bytes with their rate.
/// </summary>
public partial class TransferWindow : Window
{
    private readonly OperationTexts _texts = OperationLocalization.Current;
    private readonly Stopwatch _watch = new();

    public TransferWindow()
    {
        InitializeComponent();
        Title = _texts.TransferTitle;
        HeadingText.Text = _texts.TransferHeading;
        FileText.Text = _texts.Preparing;
    }

    /// <summary>
    /// The action is the Transferring or Moving text, filled with the method and the file name.
    /// </summary>
    public void StartFile(string action, string method, string name, int number, int count)
    {
        FileText.Text = string.Format(action, method, name);
        CountText.Text = string.Format(_texts.FileOf, number, count);
        BytesText.Text = _texts.Running;
        FileProgress.Value = 0;
        _watch.Restart();
    }

    /// <summary>
    /// A total of 0 means the size is unknown, so only the bytes so far are shown.
    /// </summary>
    public void Report(TransferProgressInfo info)
    {
        var rate = FileEntry.FormatSize((long)(info.BytesTransferred / Math.Max(_watch.Elapsed.TotalSeconds, 0.001)));
        if (info.TotalBytes > 0)
        {
            FileProgress.Value = 100d * info.BytesTransferred / info.TotalBytes;
            BytesText.Text = string.Format(_texts.BytesOf, FileEntry.FormatSize(info.BytesTransferred), FileEntry.FormatSize(info.TotalBytes), rate);
        }
        else
        {
            BytesText.Text = string.Format(_texts.BytesTransferred, FileEntry.FormatSize(info.BytesTransferred), rate);
        }
    }
}
