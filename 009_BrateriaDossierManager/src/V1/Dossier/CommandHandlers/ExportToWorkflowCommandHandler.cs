using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Contracts.V1.Dossier.Command;
using Brateria.DossierManager.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.DossierExport.Command;

namespace Brateria.DossierManager.V1.Dossier.CommandHandlers;

public class ExportToWorkflowCommandHandler(
    ISender sender,
    ICreator<CreateExportRequestDto,
        Dossiers.Contracts.V1.DossierExport.Dto.DossierExportRequestDto> dossierExportRequestCreator) : IRequestHandler<ExportToWorkflowCommand,
        ExportToWorkflowResponseDto>
{
    public async Task<ExportToWorkflowResponseDto> Handle(ExportToWorkflowCommand request,
        CancellationToken cancellationToken)
    {
        if (request.Export == null) throw new RequiredPropertyIsNullException(nameof(request.Export));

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
        // step; both steps must finish before the empty response is returned.
        await sender.Send(new ProcessDossierExportCommand { ExportId = requestResult.ExportId }, cancellationToken);

        return new ExportToWorkflowResponseDto();
    }
}
