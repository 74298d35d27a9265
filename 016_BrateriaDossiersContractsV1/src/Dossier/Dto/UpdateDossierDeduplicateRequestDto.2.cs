using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Dto;

/// <summary>
/// DTO for updating dossier deduplication flag
/// </summary>

public record UpdateDossierDeduplicateRequestDto
{
    /// <summary>
    /// Dossier ID to update
    /// </summary>
    public required Guid DossierId { get; set; }

    /// <summary>
    /// Whether deduplication is allowed (true: allowed, false: not allowed)
    /// </summary>
    public required bool IsAllowDeduplicate { get; set; }

    /// <summary>
    /// Update reason
    /// </summary>
    public string? UpdateCause { get; set; }
}
