/*
 * Builds validation and revalidation requests for dossier documents and posts them through the
 * injected downstream API handler to fixed relative endpoints. The single-document validation
 * method wraps its id in a one-element array and calls the multi-document method, which does the
 * actual post. A null response from the handler is turned into an HttpRequestException, so callers
 * get either a response object or an exception, never null. Revalidation posts a query type rather
 * than a command and takes no grouping or ordering options.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.DossierManager.Portal.Core.Handlers;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Query;

namespace Brateria.DossierManager.Portal.Core.Anonymize.Services;

[ScopedLifetime]
internal sealed class AnonymizeService : IAnonymizeService
{
    private readonly IDownstreamApiHandler _downstreamApiHandler;

    public AnonymizeService(IDownstreamApiHandler downstreamApiHandler)
    {
        _downstreamApiHandler = downstreamApiHandler;
    }

    /// <summary>
    /// Always requests ascending order with no sort field, and adds a stricter check than the list
    /// method: a response whose DocumentProcessIds is null also throws, even though the response
    /// object itself was returned.
    /// </summary>
    public async Task<ValidateDocumentsResponseDto> GetDocumentManualValidationUrlAsync(int dossierId, Guid documentId, Guid? groupId = null)
    {
        var docs = await GetDocumentsManualValidationUrlAsync(dossierId, new[] {documentId}, groupId, true, null);
        
        if (docs.DocumentProcessIds == null)
        {
            throw new HttpRequestException($"An error occurred while retrieving the validation url");
        }

        return docs;
    }

    public async Task<ValidateDocumentsResponseDto> GetDocumentsManualValidationUrlAsync(int dossierId, IEnumerable<Guid> documentIds, Guid? groupId, bool orderAscending = true, string? orderByFieldName = null)
    {
        // A blank or whitespace-only sort field, such as "  ", becomes null, so the request
        // carries no sort field instead of an empty one.
        if (string.IsNullOrWhiteSpace(orderByFieldName))
        {
            orderByFieldName = null;
        }
        
        var apiName = "api/dossiermanager/v1/document/Validate";
            
        // The id sequence is materialized with ToList when the request is built, so it is
        // enumerated only once, here.
        var command = new ValidateDocumentsCommand()
        {
            Documents = new ValidateDocumentsRequestDto()
            {
                DossierId = dossierId,
                DocumentIds = documentIds.ToList(),
                GroupId = groupId,
                OrderAscending = orderAscending,
                OrderByFieldName = orderByFieldName
            }
        };

        var result = await _downstreamApiHandler.PostAsync<ValidateDocumentsCommand, ValidateDocumentsResponseDto>(command, apiName);
        // A null response from the handler is raised as an exception, so callers never receive
        // null.
        if (result == null)
        {
            throw new HttpRequestException($"An error occurred while retrieving the validation url");
        }

        return result;
    }
    
    /// <summary>
    /// The caller's list is placed into the request as-is rather than copied, and no check is made
    /// for an empty list.
    /// </summary>
    public async Task<ReValidateDocumentsResponseDto> GetDocumentManualReValidationUrlAsync(int dossierId, List<Guid> documentIds)
    {
        var apiName = "api/dossiermanager/v1/document/ReValidate";
        var query = new ReValidateDocumentsQuery
        {
            Documents = new ReValidateDocumentsRequestDto
            {
                DocumentIds = documentIds,
                DossierId = dossierId
            }
        };

        var result = await _downstreamApiHandler.PostAsync<ReValidateDocumentsQuery, ReValidateDocumentsResponseDto>(query, apiName);
        if (result == null)
        {
            throw new HttpRequestException($"An error occurred while retrieving the revalidation url");
        }

        return result;
    }
}
