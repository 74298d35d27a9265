/*
 * Wraps a CreateExportRequestDto in a MediatR request that returns an ExportToWorkflowResponseDto.
 */
using MediatR;
using Brateria.DossierManager.Contracts.V1.Dossier.Dto;

namespace Brateria.DossierManager.Contracts.V1.Dossier.Command;

public record ExportToWorkflowCommand : IRequest<ExportToWorkflowResponseDto>
{
    public CreateExportRequestDto Export { get; set; }
}
