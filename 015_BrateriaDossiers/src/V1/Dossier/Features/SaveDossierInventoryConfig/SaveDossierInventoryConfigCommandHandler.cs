/*
 * Stores a dossier's inventory column configuration. It rejects a missing or empty column map,
 * then uses the claims provider and the repository to confirm that the dossier exists in the
 * caller's virtual tenant, and only then writes the map's values. Validation runs before
 * authorization, and authorization before the write.
 */
namespace Brateria.Dossiers.V1.Dossier.Features.SaveDossierInventoryConfig;

using System.Linq;
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Providers;
using Brateria.Dossiers.Contracts.V1.Inventory.Command;
using Brateria.Dossiers.Contracts.V1.Inventory.Dto;
using Brateria.Dossiers.Domain.Abstractions;

public class SaveDossierInventoryConfigCommandHandler : IRequestHandler<SaveInventoryConfigCommand, SaveInventoryConfigResponseDto>
{
    private readonly IDossierRepository _dossierRepository;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;

    public SaveDossierInventoryConfigCommandHandler(IDossierRepository dossierRepository,
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider)
    {
        _dossierRepository = dossierRepository;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
    }

    public async Task<SaveInventoryConfigResponseDto> Handle(SaveInventoryConfigCommand request, CancellationToken cancellationToken)
    {
        // An empty map fails here, before claims are read or the repository is called.
        if (request.ColumnMap == null || request.ColumnMap.Count == 0)
        {
            throw new RequiredPropertyIsNullException("columnMap must be provided and non-empty.");
        }

        // Only a dossier of the caller's virtual tenant has its config written.
        var userClaims = _authenticatedCustomClaimsProvider.GetUserClaims();
        // Without a virtual tenant the check short-circuits and no query runs.
        if (!userClaims.VirtualTenantId.HasValue
            || !await _dossierRepository.DossierExistsAsync(userClaims.VirtualTenantId.Value, request.DossierId))
        {
            throw new UnauthorizedAccessException(nameof(request.DossierId));
        }

        // Keys are dropped; the saved list keeps the map's enumeration order.
        var columns = request.ColumnMap.Select(kv => kv.Value).ToList();
        await _dossierRepository.SaveInventoryConfigAsync(request.DossierId, columns);

        // The response is empty; success means returning without an exception.
        return new SaveInventoryConfigResponseDto();
    }
}
