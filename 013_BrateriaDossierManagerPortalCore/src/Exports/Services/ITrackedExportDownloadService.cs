/*
 * Downloads a tracked export, either whole or one part by id, for a virtual tenant. It takes a
 * Range header value and returns the raw HTTP response.
 */
namespace Brateria.DossierManager.Portal.Core.Exports.Services;

public interface ITrackedExportDownloadService
{
    Task<HttpResponseMessage> DownloadAsync(
        Guid exportId,
        Guid virtualTenantId,
        string rangeHeader,
        CancellationToken cancellationToken);

    Task<HttpResponseMessage> DownloadPartAsync(
        Guid exportId,
        string partId,
        Guid virtualTenantId,
        string rangeHeader,
        CancellationToken cancellationToken);
}
