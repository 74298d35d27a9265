/*
 * Turns a dossier creation request into a create command for the Dossiers service. The account,
 * project and workflow ids come from the workflow looked up for the caller's virtual tenant, and
 * the deduplicate flag comes from that tenant. All lookups and the final create go through one
 * MediatR sender in a fixed order: workflow, tenant, the optional export workflow, then the create
 * itself. Only the new dossier's id is returned to the caller.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Providers;
using Brateria.DossierManager.Contracts.V1.Dossier.Command;
using Brateria.DossierManager.Contracts.V1.Dossier.Dto;
using Brateria.Settings.Contracts.V1.Workflow.Dto;
using Brateria.Settings.Contracts.V1.Workflow.Query;
using Brateria.Users.Contracts.V1.VirtualTenant.Dto;
using Brateria.Users.Contracts.V1.VirtualTenant.Query;

namespace Brateria.DossierManager.V1.Dossier.CommandHandlers;

internal sealed class CreateDossierCommandHandler(
    ISender sender,
    IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider)
    : IRequestHandler<CreateDossierCommand, CreateDossierResponseDto>
{
    public async Task<CreateDossierResponseDto> Handle(CreateDossierCommand request, CancellationToken cancellationToken)
    {
        // Both checks run before any query is sent, so a request without a dossier or a workflow
        // id throws without touching other services.
        if (request.Dossier == null) throw new RequiredPropertyIsNullException(nameof(request.Dossier));
        if (!request.Dossier.WorkflowId.HasValue) throw new RequiredPropertyIsNullException("WorkflowId");

        // The virtual tenant id from the caller's claims scopes both workflow queries and also
        // picks the tenant whose Deduplicate flag is copied below.
        var authenticatedUserClaims = authenticatedCustomClaimsProvider.GetUserClaims();
        var getAnonymizeWorkflowByIdQuery = new GetAnonymizeWorkflowByIdQuery
        {
            Id = request.Dossier.WorkflowId.Value,
            ExternalTenantId = authenticatedUserClaims.VirtualTenantId
        };
        var workflow = await sender.Send(getAnonymizeWorkflowByIdQuery, cancellationToken);

        var getVirtualTenantByIdQuery = new GetVirtualTenantByIdQuery { TenantId = authenticatedUserClaims.VirtualTenantId };
        var tenant = await sender.Send(getVirtualTenantByIdQuery, cancellationToken);
        // A tenant that cannot be found stops creation with KeyNotFoundException before any create
        // command is built.
        if (tenant == null) throw new KeyNotFoundException("tenant");

        // The type is fully qualified because the handler's own request type has the same name,
        // CreateDossierCommand, in another namespace.
        var createDossierInDossiersCommand = new Dossiers.Contracts.V1.Dossier.Command.CreateDossierCommand
        {
            Dossier = new Dossiers.Contracts.V1.Dossier.Dto.CreateDossierRequestDto
            {
                ApplicantName = request.Dossier.ApplicantName,
                Deadline = request.Dossier.Deadline,
                AccountId = workflow.AccountId,
                ExternalWorkflowId = workflow.WorkflowId,
                DossierName = request.Dossier.DossierName,
                ProjectId = workflow.ProjectId,
                CaseId = request.Dossier.CaseId,
                Deduplicate = tenant.Deduplicate,
            }
        };


        // The export account, project and workflow ids are set only when an export workflow id was
        // given; otherwise they stay unset on the command.
        if (request.Dossier.ExportWorkflowId.HasValue)
        {
            var getExportWorkflowByIdQuery = new GetExportWorkflowByIdQuery
            {
                Id = request.Dossier.ExportWorkflowId.Value,
                ExternalTenantId = authenticatedUserClaims.VirtualTenantId
            };
            var exportWorkflow = await sender.Send(getExportWorkflowByIdQuery, cancellationToken);
            // These values are written into the command built above, so this block must stay
            // between that construction and the send below.
            createDossierInDossiersCommand.Dossier.ExportAccountId = exportWorkflow.AccountId;
            createDossierInDossiersCommand.Dossier.ExportProjectId = exportWorkflow.ProjectId;
            createDossierInDossiersCommand.Dossier.ExportWorkflowId = exportWorkflow.WorkflowId;
        }

        var createDossierInDossiersResult =
            await sender.Send(createDossierInDossiersCommand, cancellationToken);
        return new CreateDossierResponseDto
        {
            DossierId = createDossierInDossiersResult.DossierId,
        };
    }
}
