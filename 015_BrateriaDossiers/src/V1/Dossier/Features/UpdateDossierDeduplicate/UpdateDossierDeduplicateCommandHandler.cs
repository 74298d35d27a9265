/*
 * Turns the deduplication setting of a dossier on or off, taking the tenant from the request
 * rather than from the user's claims. Handle requires the Dossier, its VirtualTenantId and its
 * DossierId, then loads the dossier. It refuses when the dossier is missing or already holds
 * documents. Otherwise it sets Deduplicate on the loaded entity and saves through the repository.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Exceptions;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Dossier.Features.UpdateDossierDeduplicate;

/// <summary>
/// Handles the <see cref="UpdateDossierDeduplicateCommand" />
/// </summary>
internal sealed class UpdateDossierDeduplicateCommandHandler : IRequestHandler<UpdateDossierDeduplicateCommand>
{
    private readonly IDossierRepository _dossierRepository;

    public UpdateDossierDeduplicateCommandHandler(IDossierRepository dossierRepository)
    {
        _dossierRepository = dossierRepository;
    }

    /// <summary>
    /// Handles the specified request.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="cancellationToken">The cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
    public async Task Handle(UpdateDossierDeduplicateCommand request, CancellationToken cancellationToken)
    {
        if (request.Dossier == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Dossier));
        }

        if (!request.Dossier.VirtualTenantId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Dossier.VirtualTenantId));
        }

        if (!request.Dossier.DossierId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Dossier.DossierId));
        }

        // Unlike the deadline and name handlers, this one checks for a null result and turns it
        // into KeyNotFoundException.
        var dossier = await _dossierRepository.GetDossierByIdAsync(
            request.Dossier.VirtualTenantId.Value,
            request.Dossier.DossierId.Value);

        if (dossier == null)
        {
            throw new KeyNotFoundException($"Dossier with id {request.Dossier.DossierId} not found.");
        }
        
        // A dossier with one or more documents rejects the change, even when the requested value
        // equals the current one.
        if (dossier.DocumentCount > 0)
        {
            throw new ValidationException("Cannot change deduplication setting for dossiers with documents.");
        }
        
        dossier.Deduplicate = request.Dossier.Deduplicate;
        
        // UpdateDossier takes no arguments, so the new value is saved only through the entity
        // instance loaded above.
        await _dossierRepository.UpdateDossier();
    }
}
