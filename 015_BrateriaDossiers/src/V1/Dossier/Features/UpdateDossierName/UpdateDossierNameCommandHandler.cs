/*
 * Renames a dossier in the caller's tenant and logs the old and new names. Handle rejects a
 * missing Dossier, DossierId or DossierName and takes the tenant from the authenticated user's
 * custom claims. It reads the dossier to keep its current name, then writes the new name through
 * UpdateDossierNameAsync. Length limits on the name are enforced only by the validator, not here.
 */
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Core.Providers;
using Brateria.Dossiers.Domain.Abstractions;
using MediatR;

namespace Brateria.Dossiers.V1.Dossier.Features.UpdateDossierName;

/// <summary>
/// Handles the <see cref="UpdateDossierNameCommand" />
/// </summary>
internal sealed class UpdateDossierNameCommandHandler : IRequestHandler<UpdateDossierNameCommand>
{
    private readonly IDossierRepository _dossierRepository;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
    private readonly ILogger<UpdateDossierNameCommandHandler> _logger;

    public UpdateDossierNameCommandHandler(IDossierRepository dossierRepository,
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider,
        ILogger<UpdateDossierNameCommandHandler> logger)
    {
        _dossierRepository = dossierRepository;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
        _logger = logger;
    }

    public async Task Handle(UpdateDossierNameCommand request, CancellationToken cancellationToken)
    {
        if (request.Dossier == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Dossier));
        }

        if (!request.Dossier.DossierId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Dossier.DossierId));
        }

        // Only null is rejected here; an empty or short name relies on the validator's length
        // rules.
        if (request.Dossier.DossierName == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Dossier.DossierName));
        }

        var userCustomClaims = _authenticatedCustomClaimsProvider.GetUserClaims();

        // Without a tenant the request ends quietly, with nothing changed or logged.
        if (!userCustomClaims.VirtualTenantId.HasValue)
        {
            return;
        }

        var dossier =
            await _dossierRepository.GetDossierByIdAsync(userCustomClaims.VirtualTenantId.Value,
                request.Dossier.DossierId.Value);

        // Captured before the write so the log entry shows the name being replaced.
        var oldDossierName = dossier.Name;

        await _dossierRepository.UpdateDossierNameAsync(userCustomClaims.VirtualTenantId.Value,
            request.Dossier.DossierId.Value, request.Dossier.DossierName);

        // Written only after the repository write returns, with DossierId taken from the request
        // as its nullable value.
        _logger.LogInformation(
            "[DossierId={DossierId}] Dossier name updated from {OldDossierName} to {NewDossierName}.",
            request.Dossier.DossierId, oldDossierName, request.Dossier.DossierName);
    }
}
