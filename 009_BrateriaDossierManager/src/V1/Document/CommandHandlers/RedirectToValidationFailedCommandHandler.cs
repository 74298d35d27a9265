/*
 * Sends a dossier back toward validation. All processes in a given group are deleted, then the
 * stored state of every document in the dossier is restored. The handler first checks that a
 * dossier id, a group id and a signed-in user are present. It returns the ids of the processes
 * that were deleted.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Connectors.Enterprise.Services.Process;
using Brateria.DossierManager.Contracts.V1.Document.Command;
using Brateria.DossierManager.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Providers;
using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Command;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.DossierManager.V1.Document.CommandHandlers;

internal sealed class RedirectToValidationFailedCommandHandler : IRequestHandler<RedirectToValidationFailedCommand, RedirectToValidationFailedResponseDto>
{
    private readonly IProcessService _processService;
    private readonly ISignedInUserProvider _signedInUserProvider;
    private readonly IRestoreRevalidatedDocumentStateService _restoreRevalidatedDocumentStateService;
    private readonly IDocumentRepository _documentRepository;

    public RedirectToValidationFailedCommandHandler(
        IProcessService processService,
        ISignedInUserProvider signedInUserProvider,
        IRestoreRevalidatedDocumentStateService restoreRevalidatedDocumentStateService,
        IDocumentRepository documentRepository)
    {
        _processService = processService;
        _signedInUserProvider = signedInUserProvider;
        _restoreRevalidatedDocumentStateService = restoreRevalidatedDocumentStateService;
        _documentRepository = documentRepository;
    }

    public async Task<RedirectToValidationFailedResponseDto> Handle(RedirectToValidationFailedCommand command,
        CancellationToken cancellationToken)
    {
        if (command.DossierId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(command.DossierId));
        }

        if (command.GroupId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(command.GroupId));
        }

        // The user is only checked for presence; nothing else in this handler uses it.
        var user = await _signedInUserProvider.GetAsync();

        if (user == null)
        {
            throw new RequiredPropertyIsNullException(nameof(user));
        }

        var request = new DeleteProcessesByGroupIdCommand
        {
            GroupId = command.GroupId,
        };

        // Processes are deleted before any document state is restored. If deletion throws, no
        // document state changes.
        var response = await _processService.DeleteProcessesForDocuments(request, cancellationToken);

        // This selects every document in the dossier, not only those linked to the group whose
        // processes were deleted.
        var documentIds = await _documentRepository.GetAllDocumentIdsByDossierId(command.DossierId.Value);

        await _restoreRevalidatedDocumentStateService.RestoreAsync(
            documentIds.ToList(),
            command.DossierId.Value,
            cancellationToken
        );

        // Only the deleted process ids from the process service are passed back.
        return new RedirectToValidationFailedResponseDto
        {
            DeletedProcessIds = response.DeletedProcessIds
        };
    }
}
