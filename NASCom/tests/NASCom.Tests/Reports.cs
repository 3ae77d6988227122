using NASCom.Services;

namespace NASCom.Tests;

/// <summary>
/// Records each progress report as it is made; Progress&lt;T&gt; would post them to the thread pool.
/// </summary>
internal sealed class Reports<T> : List<T>, IProgress<T>
{
    public void Report(T value) => Add(value);
}

/// <summary>
/// Holds each read of an upload back so that its last byte goes out after the given time, as on
/// a slow line. Each attempt that starts again from the first bytes is paced anew.
/// </summary>
internal sealed class Paced(TimeSpan duration) : IProgress<TransferProgressInfo>
{
    private readonly System.Diagnostics.Stopwatch _clock = new();
    private long _sent = long.MaxValue;

    public void Report(TransferProgressInfo value)
    {
        if (value.BytesTransferred <= _sent) _clock.Restart();
        _sent = value.BytesTransferred;
        var due = duration * value.BytesTransferred / value.TotalBytes - _clock.Elapsed;
        if (due > TimeSpan.Zero) Thread.Sleep(due);
    }
}
