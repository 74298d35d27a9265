/*
 * Wraps the external-system dossier payload, which must be set at construction and cannot be
 * reassigned afterwards.
 */
using Brateria.DossierManager.Contracts.V1.Dossier.Dto;

namespace Brateria.DossierManager.Contracts.V1.Dossier.Command;

public record ExternalSystemCreateDossierCommand
{
    public required ExternalSystemCreateDossierRequestDto Dossier { get; init; }
}
