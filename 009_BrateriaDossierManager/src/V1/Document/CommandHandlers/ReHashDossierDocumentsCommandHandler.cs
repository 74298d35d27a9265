/*
 * Schedules a one-off Hangfire job that recomputes the SHA-256 hashes of a dossier's documents,
 * then flags the dossier as rehashed. Once that flag is set, later calls return without
 * enqueueing, so each dossier is queued at most once.
 */
using Hangfire;
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Providers;
using Brateria.DossierManager.Contracts.V1.Document.Command;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.DossierManager.V1.Document.CommandHandlers;

internal sealed class ReHashDossierDocumentsCommandHandler : IRequestHandler<ReHashDocumentsCommand>
{
    private readonly IBackgroundJobClient _backgroundJobClient;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
    private readonly IDossierRepository _repository;

    public ReHashDossierDocumentsCommandHandler(
        IBackgroundJobClient backgroundJobClient, 
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider,
        IDossierRepository dossierRepository)
    {
        _backgroundJobClient = backgroundJobClient;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
        _repository = dossierRepository;
    }

    public async Task Handle(ReHashDocumentsCommand request, CancellationToken cancellationToken)
    {
        // DossierId is a wrapper whose inner DossierId is nullable, so both levels must be
        // present.
        if (request.DossierId == null || !request.DossierId.DossierId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.DossierId));
        }

        var userCustomClaims = _authenticatedCustomClaimsProvider.GetUserClaims();
        var isRehashed = await _repository.GetDossierRehashedState(request.DossierId.DossierId.Value);

        if (isRehashed)
        {
            return;
        }

        // Enqueue only schedules the job, and the flag below is set straight after, not when the
        // job finishes.
        _backgroundJobClient.Enqueue<BackgroundJobs.ShaConverterJob>(
            job => job.ExecuteAsync(request.DossierId.DossierId.Value, cancellationToken)
        );

        // The tenant id comes from the caller's claims, and .Value throws if it is absent.
        await _repository.UpdateReHashedState(userCustomClaims.VirtualTenantId.Value, request.DossierId.DossierId.Value, true);
    }
}
