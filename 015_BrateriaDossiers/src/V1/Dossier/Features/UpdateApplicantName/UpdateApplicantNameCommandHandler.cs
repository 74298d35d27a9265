/*
 * Renames a dossier's applicant within the tenant taken from the signed-in user's claims. It
 * checks the inputs and reads the current name first. Then it writes the new name and logs both
 * names. If the claims carry no tenant, the command ends without doing anything.
 */
namespace Brateria.Dossiers.V1.Dossier.Features.UpdateApplicantName;

using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Providers;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Dossiers.Domain.Abstractions;

/// <summary>
/// Handles the update of the dossier applicant name.
/// </summary>
internal sealed class UpdateApplicantNameCommandHandler
    : IRequestHandler<UpdateApplicantNameCommand>
{
    private readonly IDossierRepository _dossierRepository;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
    private readonly ILogger<UpdateApplicantNameCommandHandler> _logger;

    public UpdateApplicantNameCommandHandler(
        IDossierRepository dossierRepository,
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider,
        ILogger<UpdateApplicantNameCommandHandler> logger)
    {
        _dossierRepository = dossierRepository;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
        _logger = logger;
    }

    public async Task Handle(UpdateApplicantNameCommand request, CancellationToken cancellationToken)
    {
        if (request.Dossier == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Dossier));
        }

        if (!request.Dossier.DossierId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Dossier.DossierId));
        }

        // Only null is rejected here, so an empty string is accepted and written as the new name.
        if (request.Dossier.ApplicantName == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Dossier.ApplicantName));
        }

        // The tenant comes from the caller's claims and not from the request, so only dossiers in
        // the caller's own tenant can be renamed.
        var userCustomClaims = _authenticatedCustomClaimsProvider.GetUserClaims();

        // A caller without a tenant claim gets no error and no update, and nothing is logged.
        if (!userCustomClaims.VirtualTenantId.HasValue)
        {
            return;
        }

        var currentDossier = await _dossierRepository.GetDossierByIdAsync(userCustomClaims.VirtualTenantId.Value, request.Dossier.DossierId.Value);
        // The old name is read before the update, because the log entry needs it afterwards.
        var oldApplicantName = currentDossier.ApplicantName;

        await _dossierRepository.UpdateApplicantNameAsync(
            userCustomClaims.VirtualTenantId.Value,
            request.Dossier.DossierId.Value,
            request.Dossier.ApplicantName);

        // The log is written only after the update call has completed.
        _logger.LogInformation(
            "[DossierId={DossierId}] Dossier applicant name updated from {OldApplicantName} to {NewApplicantName}.",
            request.Dossier.DossierId,
            oldApplicantName,
            request.Dossier.ApplicantName);
    }
}
