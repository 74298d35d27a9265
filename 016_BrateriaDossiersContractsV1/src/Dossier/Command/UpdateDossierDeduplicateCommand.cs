using MediatR;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Command;

/// <summary>
/// Command to update dossier deduplication flag
/// </summary>
public record UpdateDossierDeduplicateCommand : IRequest
{
    /// <summary>
    /// Request body containing dossier ID and deduplication flag
    /// </summary>
    public UpdateDossierDeduplicateRequestDto Dossier { get; set; } = null!;
}
