/*
 * Answers a paged, filtered query for the documents of one dossier. The handler requires a dossier
 * id, reads the caller's claims and looks the dossier up under the caller's virtual tenant; a
 * missing tenant or a null dossier ends in UnauthorizedAccessException. Requested states are
 * converted from contract to database values, every filter goes to the document repository in a
 * single call, and the returned documents are mapped to response DTOs together with the total
 * count and a page count.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Models;
using Brateria.Core.Providers;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Query;
using Brateria.Dossiers.Domain.Abstractions;
using Database = Brateria.Dossiers.Domain.Enums;
using Contract = Brateria.Dossiers.Contracts.V1.Document.Enums;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.Document.Features.GetDocumentsByDossierId;

internal sealed class GetDocumentsByDossierIdQueryHandler
    : IRequestHandler<GetDocumentsByDossierIdQuery, GetDocumentsResult>
{
    private readonly IDocumentRepository _documentRepository;
    private readonly IDossierRepository _dossierRepository;
    private readonly ICreator<Domain.Entities.Document, GetDocumentResponseDto> _documentCreator;
    /// <summary>
    /// Converts the contract document states sent by the client into the database enum the
    /// repository filters on.
    /// </summary>
    private readonly ICreator<Contract.DocumentState, Database.DocumentState> _stateCreator;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
    private readonly IFunctionalLoggingService _functionalLoggingService;

    public GetDocumentsByDossierIdQueryHandler(
        IDocumentRepository documentRepository,
        ICreator<Domain.Entities.Document, GetDocumentResponseDto> documentCreator,
        ICreator<Contract.DocumentState, Database.DocumentState> stateCreator,
        IFunctionalLoggingService functionalLoggingService,
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider, IDossierRepository dossierRepository)
    {
        _documentRepository = documentRepository;
        _documentCreator = documentCreator;
        _stateCreator = stateCreator;
        _functionalLoggingService = functionalLoggingService;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
        _dossierRepository = dossierRepository;
    }

    public async Task<GetDocumentsResult> Handle(GetDocumentsByDossierIdQuery request,
        CancellationToken cancellationToken)
    {
        if (request.DossierId == null)
            throw new RequiredPropertyIsNullException(nameof(request.DossierId));
        
        UserCustomClaims? userCustomClaims = _authenticatedCustomClaimsProvider.GetUserClaims();

        // Claims without a virtual tenant are refused before any lookup, because the tenant id is
        // what the dossier lookup is keyed on.
        if (userCustomClaims.VirtualTenantId == null)
            throw new UnauthorizedAccessException();

        
        var dossier = await _dossierRepository.GetDossierByIdAsync(userCustomClaims.VirtualTenantId.Value, request.DossierId.Value);

        // A null result for this tenant and dossier pair is refused with the same exception as a
        // missing tenant, so the caller cannot tell the two cases apart.
        if (dossier == null)
            throw new UnauthorizedAccessException();
        
        

        // Null and empty stay distinct: without States, null is passed on, while an empty States
        // array yields an empty list.
        List<Database.DocumentState>? dbModelStates = null;
        if (request.States != null)
        {
            dbModelStates = new List<Database.DocumentState>();
            foreach (var state in request.States)
            {
                // States are converted one at a time and in request order, each awaited before the
                // next.
                dbModelStates.Add(await _stateCreator.CreateAsync(state));
            }
        }

        // Unset paging falls back to page 0 and a page size of 10, and OnlyWithPageComments falls
        // back to false. The last argument is true for global admins and IdP tenant admins. The
        // result pairs the documents (Item1) with the total count (Item2).
        var response = await _documentRepository.GetHierarchicalDocumentsByDossierIdAsync(
            request.DossierId.Value,
            request.SubsetId,
            request.SearchTerm,
            dbModelStates,
            request.Tags,
            request.Subsets,
            request.OrderAscending,
            request.IsRemoved,
            request.OrderByFieldName,
            request.Page ?? 0,
            request.PageSize ?? 10,
            request.OnlyWithPageComments ?? false,
            userCustomClaims.IsGlobalAdmin || userCustomClaims.IsIdpTenantAdmin);
        
        
        return new GetDocumentsResult
        {
            Documents = await response.Item1.SelectAsync(_documentCreator.CreateAsync),
            Total = response.Item2,
            PageAmount = Math.Max(response.Item2 - 1, 0) / (request.PageSize ?? 10)
        };
    }
}
