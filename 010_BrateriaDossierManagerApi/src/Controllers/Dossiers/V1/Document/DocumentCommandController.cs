/*
 * Turns write operations on documents into MediatR commands, so the controller holds only routing
 * and authorization. All actions share one base route and differ by verb and sub-path. The class
 * carries no role attribute, so each action's own attribute decides who may call it. The roles set
 * who can call what: IsInternalUseOnly can create, tenant roles can edit comments, names, tags,
 * locks, location, removal and comparison, and global or IdP tenant admins can recover. Metadata,
 * State and FinalizeTransaction use the AuthorizeApiKey attribute instead of roles.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.DossierManager.Contracts.V1.Document.Command;
using Brateria.DossierManager.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using CreateDocumentCommand = Brateria.Dossiers.Contracts.V1.Document.Command.CreateDocumentCommand;
using CreateDocumentResponseDto = Brateria.Dossiers.Contracts.V1.Document.Dto.CreateDocumentResponseDto;

namespace Brateria.DossierManager.Api.Controllers.Dossiers.V1.Document;

[Route("api/dossiers/v1/document")]
[ApiController]
public class DocumentCommandController(ISender sender)
    : ControllerBase
{
    private readonly ISender _sender = sender;

    [HttpPost]
    [Authorize(Roles = "IsInternalUseOnly")]
    public async ValueTask<CreateDocumentResponseDto>
        CreateDocument(CreateDocumentCommand command)
    {
        return await _sender.Send(command);
    }

    [HttpPatch("Comment")]
    [Authorize(Roles = "IsTenantCoordinator, IsTenantAdministrator, IsTenantHandler")]
    public async ValueTask UpdateComment(UpdateDocumentCommentCommand command)
    {
        await _sender.Send(command);
    }

    [HttpPatch("Recover")]
    [Authorize(Roles = "IsGlobalAdmin, IsIdpTenantAdmin")]
    public async ValueTask RecoverFaultyDocument(RecoverFaultyDocumentsCommand command)
    {
        await _sender.Send(command);
    }
    
    /// <summary>
    /// Unlike Recover, this action returns the handler's ValidateDocumentsResponseDto to the
    /// caller.
    /// </summary>
    [HttpPatch("RecoverAndProcess")]
    [Authorize(Roles = "IsGlobalAdmin, IsIdpTenantAdmin")]
    public async ValueTask<ValidateDocumentsResponseDto> RecoverAndProcessFaultyDocument(
        RecoverAndProcessFaultyDocumentsCommand command)
    {
        var res = await _sender.Send(command);
        return res;
    }

    [HttpPatch("FileName")]
    [Authorize(Roles = "IsTenantCoordinator, IsTenantAdministrator, IsTenantHandler")]
    public async ValueTask UpdateFileName(UpdateDocumentFileNameCommand command)
    {
        await _sender.Send(command);
    }

    [HttpPatch("Tags")]
    [Authorize(Roles = "IsTenantCoordinator, IsTenantAdministrator, IsTenantHandler")]
    public async ValueTask UpdateTags(UpdateDocumentTagsCommand command)
    {
        await _sender.Send(command);
    }

    [HttpPatch("Move")]
    [Authorize(Roles = "IsTenantCoordinator, IsTenantAdministrator, IsTenantHandler")]
    public async ValueTask MoveDocuments(MoveDocumentsCommand command)
    {
        await _sender.Send(command);
    }


    [HttpPatch("Remove")]
    [Authorize(Roles = "IsTenantCoordinator, IsTenantAdministrator, IsTenantHandler")]
    public async ValueTask MarkAsRemoved(MarkDocumentsRemovedCommand command)
    {
        await _sender.Send(command);
    }

    [HttpPatch("Restore")]
    [Authorize(Roles = "IsTenantCoordinator, IsTenantAdministrator, IsTenantHandler")]
    public async ValueTask RestoreDocument(RestoreDocumentsCommand command)
    {
        await _sender.Send(command);
    }

    [HttpPatch("Lock")]
    [Authorize(Roles = "IsTenantCoordinator, IsTenantAdministrator, IsTenantHandler")]
    public async ValueTask UpdateLock(UpdateDocumentLockCommand command)
    {
        await _sender.Send(command);
    }
    


    /// <summary>
    /// AllowAnonymous lifts role requirements, so AuthorizeApiKey is the only authorization
    /// attribute left on this action and the next two.
    /// </summary>
    [HttpPatch("Metadata")]
    [AllowAnonymous]
    [Attributes.AuthorizeApiKey]
    public async ValueTask UpdateState(UpdateDocumentMetadataCommand command)
    {
        await _sender.Send(command);
    }
    /// <summary>
    /// This is a second overload named UpdateState, and routing tells the two apart by their
    /// Metadata and State templates, not by method name.
    /// </summary>
    [HttpPatch("State")]
    [AllowAnonymous]
    [Attributes.AuthorizeApiKey]
    public async ValueTask UpdateState(UpdateDocumentStateCommand command)
    {
        await _sender.Send(command);
    }
    

    [HttpPost("FinalizeTransaction")]
    [AllowAnonymous]
    [Attributes.AuthorizeApiKey]
    public async ValueTask FinalizeTransaction(FinalizeTransactionCommand command)
    {
        await _sender.Send(command);
    }

    /// <summary>
    /// The handler's outcome is not returned, so callers get no comparison data from this response.
    /// </summary>
    [HttpPost("Compare")]
    [Authorize(Roles = "IsTenantCoordinator, IsTenantAdministrator, IsTenantHandler")]
    public async ValueTask CompareDocuments(CompareDocumentsByDossierIdCommand command)
    {
        await _sender.Send(command);
    }

}
