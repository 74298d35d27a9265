/*
 * Answers whether every document in a dossier has been compared. It reads the caller's virtual
 * tenant from the claims and passes it with the dossier id to the repository, then wraps the
 * repository's result in a DTO.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Core.Providers;
using Brateria.Core.Models;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Query;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Dossier.Features.GetDossierCompareStatus;

internal sealed class GetDossierCompareStatus : IRequestHandler<GetDossierCompareStatusQuery, GetDossierCompareStatusDto>
{
    private readonly IDossierRepository _repository;
    private readonly ILogger<GetDossierCompareStatus> _logger;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;

    public GetDossierCompareStatus(
        IDossierRepository repository, 
        ILogger<GetDossierCompareStatus> logger,
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider)
    {
        _repository = repository;
        _logger = logger;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
    }

    public async Task<GetDossierCompareStatusDto> Handle(GetDossierCompareStatusQuery request, CancellationToken cancellationToken)
    {
        // Claims are read before the dossier id is validated, but they are only used after that
        // check passes.
        var customUserClaims = _authenticatedCustomClaimsProvider.GetUserClaims();
        
        if (!request.DossierId.HasValue)
            throw new RequiredPropertyIsNullException("DossierId");

        // VirtualTenantId is read with .Value and no HasValue check. A caller without a tenant
        // claim gets an InvalidOperationException instead of a domain exception.
        var response = await _repository.GetDossierComparedState(customUserClaims.VirtualTenantId.Value, request.DossierId.Value);

        // Whatever the repository returns is passed through unchanged as AllDocumentsCompared.
        return new GetDossierCompareStatusDto
        {
            AllDocumentsCompared = response
        };
    }
}
