/*
 * MediatR command carrying a dossier export request under the JSON key export, answered with the
 * new export's id and status.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.DossierExport.Dto;

namespace Brateria.Dossiers.Contracts.V1.DossierExport.Command;

public record RequestDossierExportCommand : IRequest<RequestDossierExportResponseDto>
{
    [Required]
    [JsonPropertyName("export")]
    public required DossierExportRequestDto Export { get; init; }

    /// <summary>
    /// Left out of JSON, so a serialized request cannot change it; it stays true unless code sets
    /// it while building the command.
    /// </summary>
    [JsonIgnore]
    public bool PublishRequestedNotification { get; init; } = true;
}
