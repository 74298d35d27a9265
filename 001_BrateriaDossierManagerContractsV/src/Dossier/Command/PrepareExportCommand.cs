/*
 * Takes the same CreateExportRequestDto payload as the workflow export, but returns a
 * PrepareExportResponseDto.
 */
using MediatR;
using Brateria.DossierManager.Contracts.V1.Dossier.Dto;

namespace Brateria.DossierManager.Contracts.V1.Dossier.Command;

public record PrepareExportCommand : IRequest<PrepareExportResponseDto>
{
    public CreateExportRequestDto Export { get; set; }
}
