/*
 * Foxit calls GetSize and ReadBlock to pull bytes from the wrapped stream. Exceptions are not
 * allowed to leave these overrides; instead they are recorded as FirstError and reported as a size
 * of 0 or a false read, for callers to inspect once the document is gone. Dispose frees the
 * GCHandle taken in the constructor.
 */
using System.Buffers;
using System.Runtime.InteropServices;
using foxit.common.fxcrt;

namespace Brateria.Files.Services;

/// <summary>
/// A <see cref="FileReaderCallback"/> that serves PDF data from any seekable <see cref="Stream"/>,
/// so Foxit can parse a document without it first being materialised as a full byte array in memory.
/// </summary>
internal sealed class FoxitStreamFileReaderCallbackService : FileReaderCallback
{
    private readonly Stream _stream;
    private readonly bool _disposeStream;
    private GCHandle _nativeCallbackRoot;
    private Exception _firstError;
    private bool _disposed;

    public FoxitStreamFileReaderCallbackService(Stream stream, bool disposeStream = false)
    {
        _stream = stream ?? throw new ArgumentNullException(nameof(stream));
        _disposeStream = disposeStream;
        // A normal GCHandle prevents the garbage collector from reclaiming this instance from
        // construction until Dispose.
        _nativeCallbackRoot = GCHandle.Alloc(this);
    }

    public Exception FirstError => _firstError;

    public override long GetSize()
    {
        try
        {
            return _stream.Length;
        }
        catch (Exception ex)
        {
            Capture(ex);
            return 0;
        }
    }

    public override bool ReadBlock(IntPtr buffer, long offset, uint size)
    {
        try
        {
            if (size == 0)
                return true;

            // A null buffer, a negative offset or a size too large for one managed array is
            // rejected without touching the stream.
            if (buffer == IntPtr.Zero || offset < 0 || size > int.MaxValue)
                return false;

            _stream.Seek(offset, SeekOrigin.Begin);

            var length = (int)size;
            var temp = ArrayPool<byte>.Shared.Rent(length);
            try
            {
                var read = 0;
                // Read may return fewer bytes than asked for, so the loop continues until the
                // block is full or the stream ends. Asking for 100 bytes 50 bytes before the end
                // therefore returns false.
                while (read < length)
                {
                    var n = _stream.Read(temp, read, length - read);
                    if (n == 0)
                        break;
                    read += n;
                }

                if (read != length)
                    return false;

                // The rented array can be longer than requested, so only the first length bytes
                // are copied before it is returned in the finally block.
                Marshal.Copy(temp, 0, buffer, length);
                return true;
            }
            finally
            {
                ArrayPool<byte>.Shared.Return(temp);
            }
        }
        catch (Exception ex)
        {
            Capture(ex);
            return false;
        }
    }

    public override void Release()
    {
        try
        {
            // The stream is disposed only when the instance was built with disposeStream set; by
            // default the caller owns the stream.
            if (_disposeStream)
                _stream.Dispose();
        }
        catch (Exception ex)
        {
            Capture(ex);
        }
    }

    public override void Dispose()
    {
        // The _disposed guard makes repeated Dispose calls no-ops, so the handle is freed at most
        // once.
        if (_disposed)
            return;

        _disposed = true;
        base.Dispose();

        if (_nativeCallbackRoot.IsAllocated)
            _nativeCallbackRoot.Free();
    }

    private void Capture(Exception ex)
    {
        // Later errors never overwrite the first one.
        _firstError ??= ex;
    }
}
