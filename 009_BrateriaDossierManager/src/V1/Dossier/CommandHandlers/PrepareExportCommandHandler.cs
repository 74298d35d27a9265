/*
 * Prepares a dossier export in one call by sending two Dossiers commands in order. The request
 * command creates the export and returns its id, and the process command then builds it by that
 * id. The outcome's file name, size and zip-part details are copied into the response. A null
 * Export fails before anything is sent.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Contracts.V1.Dossier.Command;
using Brateria.DossierManager.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.DossierExport.Command;

namespace Brateria.DossierManager.V1.Dossier.CommandHandlers;

public class PrepareExportCommandHandler : IRequestHandler<PrepareExportCommand, PrepareExportResponseDto>
{
    private readonly ISender _sender;
    private readonly ICreator<CreateExportRequestDto, Dossiers.Contracts.V1.DossierExport.Dto.DossierExportRequestDto> _dossierExportRequestCreator;

    public PrepareExportCommandHandler(
        ISender sender,
        ICreator<CreateExportRequestDto, Dossiers.Contracts.V1.DossierExport.Dto.DossierExportRequestDto> dossierExportRequestCreator)
    {
        _sender = sender;
        _dossierExportRequestCreator = dossierExportRequestCreator;
    }

    public async Task<PrepareExportResponseDto> Handle(
        PrepareExportCommand request,
        CancellationToken cancellationToken)
    {
        if (request.Export == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Export));
        }

        // Step 1: Request export and get export ID
        var requestCommand = new RequestDossierExportCommand()
        {
            Export = await _dossierExportRequestCreator.CreateAsync(request.Export),
            PublishRequestedNotification = false
        };
        
        var requestResult = await _sender.Send(requestCommand, cancellationToken);
    
        // Step 2: Process export immediately
        var processCommand = new ProcessDossierExportCommand()
        {
            ExportId = requestResult.ExportId
        };
        
        // Processing needs the ExportId from the first send, so the two sends cannot be reordered
        // or run in parallel. If processing fails, the request has already been sent.
        var processResult = await _sender.Send(processCommand, cancellationToken);

        if (processResult == null)
        {
            // A null outcome is reported as a missing "result" property instead of being returned
            // as an empty response.
            throw new RequiredPropertyIsNullException("result");
        }
        
        // Return file information
        return new PrepareExportResponseDto()
        {
            FileName = processResult.FileName,
            FileSize = processResult.FileSize,
            IsZipParts = processResult.IsZipParts,
            PartCount = processResult.PartCount
        };
    }
}
