using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Connectors.Enterprise.Services.Process;
using Brateria.DossierManager.Contracts.V1.Dossier.Command;
using Brateria.DossierManager.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.Dossier.Query;
using Brateria.Dossiers.Contracts.V1.DossierExport.Command;
using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;

namespace Brateria.DossierManager.V1.Dossier.CommandHandlers;

public class ExportToWorkflowCommandHandler(
    ISender sender,
    IProcessService processService,
    ICreator<CreateExportRequestDto,
        Dossiers.Contracts.V1.DossierExport.Dto.DossierExportRequestDto> dossierExportRequestCreator) : IRequestHandler<ExportToWorkflowCommand,
        ExportToWorkflowResponseDto>
{
    public async Task<ExportToWorkflowResponseDto> Handle(ExportToWorkflowCommand request,
        CancellationToken cancellationToken)
    {
        if (request.Export == null) throw new RequiredPropertyIsNullException(nameof(request.Export));

        // The dossier's export project, account and workflow; a dossier without them is refused
        // before an export is made.
        var exportSettings = await sender.Send(new GetDossierExternalExportSettingsByIdQuery { DossierId = request.Export.DossierId }, cancellationToken);

        // Marks the export as workflow-originated on a copy, leaving the incoming request
        // unchanged.
        var exportRequest = request.Export with { FromWorkflow = true };

        // No requested notification is published for exports started from a workflow.
        var requestCommand = new RequestDossierExportCommand
        {
            Export = await dossierExportRequestCreator.CreateAsync(exportRequest),
            PublishRequestedNotification = false
        };

        var requestResult = await sender.Send(requestCommand, cancellationToken);

        // Processing is sent right after queuing, using the export id returned by the request
        // step; the processed file is then handed to the export workflow, which takes it through
        // the external download routes, before the empty response is returned.
        var processResult = await sender.Send(new ProcessDossierExportCommand { ExportId = requestResult.ExportId }, cancellationToken)
                            ?? throw new RequiredPropertyIsNullException("result");
        var dossier = await sender.Send(new GetDossierByIdQuery { DossierId = request.Export.DossierId }, cancellationToken);

        await processService.CreateProcessExport(new CreateProcessExportRequestDto
        {
            ProjectId = exportSettings.ProjectId,
            AccountId = exportSettings.AccountId,
            WorkflowId = exportSettings.WorkflowId,
            FileName = processResult.FileName,
            DossierId = request.Export.DossierId,
            DossierName = dossier.DossierName,
            CaseId = dossier.CaseId,
            // An export that is not split into parts has none.
            PartCount = processResult.PartCount ?? 0,
            VirtualTenantId = dossier.ExternalTenantId,
            FileSize = processResult.FileSize
        });

        return new ExportToWorkflowResponseDto();
    }
}
