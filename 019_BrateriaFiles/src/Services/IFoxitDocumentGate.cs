/*
 * Callers await entry through this gate and receive an IDisposable handle; cancellation is
 * supported.
 */
namespace Brateria.Files.Services;

public interface IFoxitDocumentGate
{
    Task<IDisposable> EnterAsync(CancellationToken cancellationToken);
}
