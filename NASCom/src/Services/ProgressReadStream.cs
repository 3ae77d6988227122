using System.IO;

namespace NASCom.Services;

/// <summary>
/// A read-only stream over another stream that reports the bytes read so far to the progress, as
/// an upload's request body is read. Disposing it disposes the inner stream.
/// </summary>
public sealed class ProgressReadStream : Stream
{
    private readonly Stream _inner;
    private readonly long _totalBytes;
    private readonly IProgress<TransferProgressInfo>? _progress;
    private long _bytesRead;

    public ProgressReadStream(Stream inner, long totalBytes, IProgress<TransferProgressInfo>? progress)
    {
        _inner = inner;
        _totalBytes = totalBytes;
        _progress = progress;
    }

    public override bool CanRead => true;
    /// <summary>
    /// Seeking passes through, so the HTTP content can tell its length and rewind before it sends.
    /// </summary>
    public override bool CanSeek => _inner.CanSeek;
    public override bool CanWrite => false;
    public override long Length => _totalBytes;
    public override long Position { get => _bytesRead; set => _bytesRead = _inner.Position = value; }

    public override int Read(byte[] buffer, int offset, int count) => Report(_inner.Read(buffer, offset, count));

    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default) =>
        Report(await _inner.ReadAsync(buffer, cancellationToken));

    public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
        ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

    private int Report(int read)
    {
        if (read > 0)
        {
            _bytesRead += read;
            _progress?.Report(new TransferProgressInfo(_bytesRead, _totalBytes));
        }
        return read;
    }

    public override void Flush() { }
    public override long Seek(long offset, SeekOrigin origin) => _bytesRead = _inner.Seek(offset, origin);
    public override void SetLength(long value) => throw new NotSupportedException();
    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        if (disposing) _inner.Dispose();
        base.Dispose(disposing);
    }
}
