/*
 * HTTP content that copies a stream in 4096-byte chunks and reports the percentage sent after each
 * chunk through IProgress.
 */
namespace Brateria.DossierManager.Portal.Core.Files.Upload;

public sealed class ObservableStreamContent : StreamContent
{
    private readonly Stream _stream;
    private readonly IProgress<double> _progress;
    private readonly long _totalBytes;
    private long _bytesWritten;

    public ObservableStreamContent(Stream content, int bufferSize, IProgress<double> progress)
      : base(content, bufferSize)
    {
        _stream = content;
        // Reading Length here needs a seekable stream, and this value sets both the progress
        // denominator and the reported content length.
        _totalBytes = content.Length;
        _progress = progress;
    }

    protected override async Task SerializeToStreamAsync(Stream stream, System.Net.TransportContext? context)
    {
        byte[] buffer = new byte[4096];
        int bytesRead;
        while ((bytesRead = await _stream.ReadAsync(buffer)) != 0)
        {
            await stream.WriteAsync(buffer.AsMemory(0, bytesRead));
            _bytesWritten += bytesRead;
            // For a 10,000-byte stream this reports 40.96, 81.92 and then 100.
            _progress.Report((double)_bytesWritten / _totalBytes * 100);
        }
    }

    protected override bool TryComputeLength(out long length)
    {
        length = _totalBytes;
        return true;
    }
}
