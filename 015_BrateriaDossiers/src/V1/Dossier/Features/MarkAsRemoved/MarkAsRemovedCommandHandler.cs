/*
 * Sets or clears a dossier's removed flag and saves it. Before a dossier is marked removed, its
 * current user status is looked up, and the throughput service is told about the removal. The
 * removing user and a planned removal date are recorded at the same time. The checks on the
 * command's fields run in order, and each stops the call with an exception.
 */
namespace Brateria.Dossiers.V1.Dossier.Features.MarkAsRemoved;

using System.Linq;
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Providers;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Dto;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Query;

/// <summary>
/// Handler for marking a dossier as removed.
/// </summary>
internal sealed class MarkAsRemovedCommandHandler : IRequestHandler<MarkAsRemovedCommand>
{
    /// <summary>
    /// Number of days added to the UTC removal day to get the planned removal date.
    /// </summary>
    private const int RetentionPeriodInDays = 42;

    private readonly IDossierRepository _dossierRepository;
    private readonly ILogger<MarkAsRemovedCommandHandler> _logger;
    private readonly ISignedInUserProvider _signedInUserProvider;
    private readonly IDossierThroughputService _dossierThroughputService;
    private readonly ISender _sender;

    /// <summary>
    /// Initialize <see cref="MarkAsRemovedCommandHandler"/>.
    /// </summary>
    public MarkAsRemovedCommandHandler(
        IDossierRepository dossierRepository,
        ILogger<MarkAsRemovedCommandHandler> logger,
        ISignedInUserProvider signedInUserProvider,
        IDossierThroughputService dossierThroughputService,
        ISender sender)
    {
        _dossierRepository = dossierRepository;
        _logger = logger;
        _signedInUserProvider = signedInUserProvider;
        _dossierThroughputService = dossierThroughputService;
        _sender = sender;
    }

    public async Task Handle(MarkAsRemovedCommand request, CancellationToken cancellationToken)
    {
        if (request.Dossier == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Dossier));
        }

        if (!request.Dossier.DossierId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Dossier.DossierId));
        }

        if (!request.Dossier.VirtualTenantId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Dossier.VirtualTenantId));
        }

        // The dossier is looked up with the tenant id and the dossier id from the request, not
        // from the signed-in user's claims.
        var dossier = await _dossierRepository.GetDossierByIdAsync(request.Dossier.VirtualTenantId.Value, request.Dossier.DossierId.Value);

        _logger.LogInformation("[DossierId={DossierId}] Marked dossier as removed.", request.Dossier.DossierId);

        if (dossier == null)
        {
            throw new RequiredPropertyIsNullException(nameof(dossier));
        }

        var signedInUser = await _signedInUserProvider.GetAsync();
        var removedAt = DateTime.UtcNow;

        // Only a removal does this extra work. A command with IsRemoved false just clears the
        // flag, and leaves RemovedByUserId and PlannedRemovalDate as they were.
        if (request.Dossier.IsRemoved)
        {
            // The status is read before ApplyRemovedStatusAsync runs, so the service gets the
            // dossier's status value from before the removal.
            var currentStatusValue = await GetCurrentStatusValueSnapshot(dossier, cancellationToken);
            await _dossierThroughputService.ApplyRemovedStatusAsync(dossier, currentStatusValue, signedInUser.Id, removedAt);
            dossier.RemovedByUserId = signedInUser.Id;
            // The date comes from the same UTC timestamp handed to the throughput service. A
            // removal at 23:30 UTC counts from that UTC day, so the planned date is that day plus
            // 42.
            dossier.PlannedRemovalDate = DateOnly.FromDateTime(removedAt).AddDays(RetentionPeriodInDays);
        }

        // This is set on both paths, so the same command can mark a dossier removed or restore it.
        dossier.IsRemoved = request.Dossier.IsRemoved;

        await _dossierRepository.UpdateDossier();
    }

    /// <summary>
    /// Asks for the system statuses of the dossier's tenant by its external id. It returns the
    /// value of the status whose key matches the dossier's UserStatusKey.
    /// </summary>
    private async Task<string> GetCurrentStatusValueSnapshot(Domain.Entities.Dossier dossier, CancellationToken cancellationToken)
    {
        var statuses = await _sender.Send(new GetDossierUserStatusesQuery
        {
            VirtualTenantId = dossier.Tenant.ExternalId,
            FromSystem = true,
        }, cancellationToken);

        // First throws InvalidOperationException when no status has the dossier's key.
        var status = statuses.First(status => status.Key == dossier.UserStatusKey);

        // A status with a blank or whitespace-only value is rejected, so the throughput service
        // never receives an empty status.
        if (string.IsNullOrWhiteSpace(status.Value))
        {
            throw new InvalidOperationException($"Dossier user status '{dossier.UserStatusKey}' has no value.");
        }

        return status.Value!;
    }
}
