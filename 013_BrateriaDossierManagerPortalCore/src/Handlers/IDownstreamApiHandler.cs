/*
 * Generic HTTP-verb wrapper for calling a downstream API by endpoint string, with request and
 * response bodies constrained to class types. PATCH and POST have forms without a response type,
 * while DELETE has only a form that sends a body and reads a response.
 */
using Brateria.DossierManager.Contracts.V1.Document.Dto;
using Brateria.DossierManager.Contracts.V1.Document.Query;
using Brateria.DossierManager.Portal.Core.Files.Download;

namespace Brateria.DossierManager.Portal.Core.Handlers;

public interface IDownstreamApiHandler
{
    Task<TResponse> GetAsync<TResponse>(string endpoint) where TResponse : class;
    Task<TResponse> GetAsync<TRequest, TResponse>(TRequest data, string endpoint) where TRequest : class where TResponse : class;
    Task PatchAsync<TRequest>(TRequest data, string endpoint) where TRequest : class;
    Task<TResponse> PatchAsync<TRequest, TResponse>(TRequest data, string endpoint) where TRequest : class where TResponse : class;
    Task<TResponse> PostAsync<TRequest, TResponse>(TRequest data, string endpoint) where TRequest : class where TResponse : class;
    Task PostAsync<TRequest>(TRequest data, string endpoint) where TRequest : class;
    Task<TResponse> DeleteAsync<TRequest, TResponse>(TRequest data, string endpoint) where TRequest : class where TResponse : class;
    /// <summary>
    /// File download is fixed to GetDocumentFileQuery. Export downloads accept any command type and
    /// come back either as a DownloadableFile or as a raw Stream.
    /// </summary>
    Task<DownloadableFile> GetFileAsync(GetDocumentFileQuery query, string endpoint);
    Task<DownloadableFile> GetExportAsync<TCommand>(TCommand command, string endpoint) where TCommand : class;
    Task<Stream> GetExportStreamAsync<TCommand>(TCommand query, string endpoint) where TCommand : class;
}
