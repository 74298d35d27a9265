/*
 * Answers a MediatR query for one subset in four steps. The requested id must be present, and the
 * caller's claims must carry a virtual tenant id. The subset is then read from the repository, and
 * its dossier is requested under that tenant. Only after that does the creator map the subset to
 * the response DTO. A missing id is reported before the claims are read at all.
 */
namespace Brateria.Dossiers.V1.Subset.QueryHandlers;

using Common.Crosscutting.Exceptions;
using Contracts.V1.Subset.Dto;
using Contracts.V1.Subset.Query;
using Common.Crosscutting.Interfaces;
using Core.Providers;
using Domain.Abstractions;
using Domain.Entities;
using MediatR;

/// <summary>
/// Returns one subset, behind the same tenant check on its dossier as the list query; an unknown
/// id gives null.
/// </summary>
internal sealed class GetSubsetByIdQueryHandler : IRequestHandler<GetSubsetByIdQuery, GetSubsetResponseDto>
{
    private readonly ISubsetRepository _subsetRepository;
    private readonly IDossierRepository _dossierRepository;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
    private readonly ICreator<Subset, GetSubsetResponseDto> _subsetCreator;

    public GetSubsetByIdQueryHandler(ISubsetRepository subsetRepository, ICreator<Subset, GetSubsetResponseDto> subsetCreator, IDossierRepository dossierRepository, IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider)
    {
        _subsetRepository = subsetRepository;
        _subsetCreator = subsetCreator;
        _dossierRepository = dossierRepository;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
    }

    public async Task<GetSubsetResponseDto> Handle(GetSubsetByIdQuery request, CancellationToken cancellationToken)
    {
        if (!request.SubsetId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.SubsetId));
        }
        var userClaims = _authenticatedCustomClaimsProvider.GetUserClaims();

        // The ?. makes a missing claims object and claims without a tenant id fail the same way,
        // with UnauthorizedAccessException.
        if (userClaims?.VirtualTenantId == null)
        {
            throw new UnauthorizedAccessException("UserCustomClaims");
        }

        var subset = await _subsetRepository.GetSubsetByIdAsync(request.SubsetId.Value);

        if (subset == null)
        {
            // The null! only silences the non-nullable return type, so callers still receive null
            // for an unknown id.
            return null!;
        }

        // The subset's dossier is looked up under the caller's tenant before the subset is returned.
        await _dossierRepository.GetDossierByIdAsync(userClaims.VirtualTenantId.Value, subset.DossierId);

        // The dossier lookup's result is discarded; the response is built from the subset alone.
        return await _subsetCreator.CreateAsync(subset);
    }
}
