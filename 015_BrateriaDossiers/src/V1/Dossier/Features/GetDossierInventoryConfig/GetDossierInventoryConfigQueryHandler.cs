/*
 * Answers the inventory-config query for one dossier through MediatR. The caller's claims must
 * carry a virtual tenant id, and the dossier must exist under that tenant, or an
 * UnauthorizedAccessException is thrown. Only then is the dossier's column map read from the
 * repository.
 */
using MediatR;
using Brateria.Core.Providers;
using Brateria.Dossiers.Contracts.V1.Inventory.Dto;
using Brateria.Dossiers.Contracts.V1.Inventory.Query;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Dossier.Features.GetDossierInventoryConfig;

internal sealed class GetDossierInventoryConfigQueryHandler : IRequestHandler<GetInventoryConfigQuery, GetInventoryConfigResponseDto>
{
    private readonly IDossierRepository _dossierRepository;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;

    public GetDossierInventoryConfigQueryHandler(IDossierRepository dossierRepository,
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider)
    {
        _dossierRepository = dossierRepository;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
    }

    public async Task<GetInventoryConfigResponseDto> Handle(GetInventoryConfigQuery request, CancellationToken cancellationToken)
    {
        // Only a dossier of the caller's virtual tenant has its config read.
        var userClaims = _authenticatedCustomClaimsProvider.GetUserClaims();
        // The || short-circuits, so a caller with no tenant id is rejected before any repository
        // call, and .Value is read only when present.
        if (!userClaims.VirtualTenantId.HasValue
            || !await _dossierRepository.DossierExistsAsync(userClaims.VirtualTenantId.Value, request.DossierId))
        {
            // The message is the literal text "DossierId", not the requested id.
            throw new UnauthorizedAccessException(nameof(request.DossierId));
        }

        // A null result becomes an empty map, so callers always get a non-null ColumnMap.
        var columnMap = await _dossierRepository.GetInventoryConfigAsync(request.DossierId)
                        ?? new Dictionary<string, InventoryListColumnDefDto>();

        return new GetInventoryConfigResponseDto { ColumnMap = columnMap };
    }
}
