/*
 * Accepts subset commands over HTTP and hands each one to MediatR's ISender, which routes it to
 * its handler. Creating a subset is the one action that reshapes input: it maps the public
 * contract onto an internal command and stamps it with the signed-in user's id and tenant. Every
 * other action forwards its bound command unchanged and returns whatever the handler gives back,
 * if anything.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.DossierManager.Api.Providers;
using Brateria.Dossiers.Contracts.V1.Subset.Command;
using Brateria.Dossiers.Contracts.V1.Subset.Dto;
using Brateria.DossierManager.Api.Security;

namespace Brateria.DossierManager.Api.Controllers.Dossiers.V1.Subset;

/// <summary>
/// Only these three tenant roles may call these actions; the read-only role that the query
/// controller admits is left out of these writes.
/// </summary>
[Route("api/dossiers/v1/subset")]
[Authorize(Roles = $"{DossierManagerRole.IsTenantCoordinator}, {DossierManagerRole.IsTenantAdministrator}, {DossierManagerRole.IsTenantHandler}")]
[ApiController]
public class SubsetCommandController : ControllerBase
{
    private readonly ISender _sender;
    private readonly ISignedInUserProvider _signedInUserProvider;

    public SubsetCommandController(ISender sender, ISignedInUserProvider signedInUserProvider)
    {
        _sender = sender;
        _signedInUserProvider = signedInUserProvider;
    }

    [HttpPost]
    public async ValueTask<CreateSubsetResponseDto> CreateSubset(CreateSubsetCommand command)
    {
        // UserId and TenantId come from this provider rather than from the request.
        var signedInUser = await _signedInUserProvider.GetAsync();

        // A null Subset makes both DossierId and SubsetName null instead of throwing, and they are
        // sent on as null.
        var internalCommand = new Brateria.Dossiers.V1.Subset.Features.CreateSubset.CreateSubsetCommand
        {
            DossierId = command.Subset?.DossierId,
            SubsetName = command.Subset?.SubsetName,
            UserId = signedInUser.Id,
            TenantId = signedInUser.TenantId
        };

        return await _sender.Send(internalCommand);
    }

    /// <summary>
    /// From here on, commands reach the handler exactly as bound, and the controller adds no user
    /// or tenant.
    /// </summary>
    [HttpPatch("Name")]
    public async ValueTask UpdateSubsetName(UpdateSubsetNameCommand command)
    {
        await _sender.Send(command);
    }

    [HttpPatch("Comment")]
    public async ValueTask UpdateComment(UpdateSubsetCommentCommand command)
    {
        await _sender.Send(command);
    }

    [HttpPatch("Tags")]
    public async ValueTask UpdateTags(UpdateSubsetTagsCommand command)
    {
        await _sender.Send(command);
    }

    [HttpPatch("UserStatus")]
    public async ValueTask UpdateUserStatus(UpdateUserStatusCommand command)
    {
        await _sender.Send(command);
    }

    [HttpPatch("AddDocuments")]
    public async ValueTask AddDocumentsToSubset(AddDocumentsToSubsetCommand command)
    {
        await _sender.Send(command);
    }

    [HttpPatch("RemoveDocuments")]
    public async ValueTask RemoveDocumentsFromSubset(RemoveDocumentsFromSubsetCommand command)
    {
        await _sender.Send(command);
    }

    [HttpDelete("Delete")]
    public async ValueTask<DeleteSubsetResponseDto> DeleteSubset(DeleteSubsetCommand command)
    {
        return await _sender.Send(command);
    }
}
