using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.DossierManager.Contracts.V1.Settings.Query;
using Brateria.Dossiers.Contracts.V1.Dossier.Query;
using Brateria.Settings.Contracts.V1.Workflow.Dto;
using Brateria.Settings.Contracts.V1.Workflow.Query;

namespace Brateria.DossierManager.V1.Settings.QueryHandlers;

/// <summary>
/// The anonymize workflow of a dossier: the dossier's account, project and workflow ids (Dossiers)
/// looked up among the tenant's anonymize workflows (Settings). Null when none of them matches.
/// </summary>
internal sealed class GetAnonymizeWorkflowByDossierIdQueryHandler(ISender sender)
    : IRequestHandler<GetAnonymizeWorkflowByDossierIdQuery, GetAnonymizeWorkflowResponseDto>
{
    public async Task<GetAnonymizeWorkflowResponseDto> Handle(GetAnonymizeWorkflowByDossierIdQuery request, CancellationToken cancellationToken)
    {
        if (!request.DossierId.HasValue) throw new RequiredPropertyIsNullException(nameof(request.DossierId));
        if (!request.TenantId.HasValue) throw new RequiredPropertyIsNullException(nameof(request.TenantId));

        var dossierWorkflow = await sender.Send(new GetDossierWorkflowInformationByIdQuery
        {
            DossierId = request.DossierId,
            TenantId = request.TenantId
        }, cancellationToken);

        return await sender.Send(new GetAnonymizeWorkflowByValuesQuery
        {
            WorkflowId = dossierWorkflow.WorkflowId,
            AccountId = dossierWorkflow.AccountId,
            ProjectId = dossierWorkflow.ProjectId,
            ExternalTenantId = request.TenantId
        }, cancellationToken);
    }
}
