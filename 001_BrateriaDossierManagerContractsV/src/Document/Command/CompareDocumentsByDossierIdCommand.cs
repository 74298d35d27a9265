/*
 * MediatR request carrying one dossier-comparison DTO, read from the JSON key dossierToCompare,
 * whose handler answers with a CompareDocumentsByDossierIdResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using JetBrains.Annotations;
using MediatR;
using Brateria.DossierManager.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.DossierManager.Contracts.V1.Document.Command;

/// <summary>
/// DossierToCompare has no initializer, so it stays null unless the binder or sender sets it.
/// </summary>
public class CompareDocumentsByDossierIdCommand : IRequest<CompareDocumentsByDossierIdResponseDto>
{
    /// <summary>
    /// The ID of the dossier to compare with.
    /// </summary>
    [Required]
    [JsonPropertyName("dossierToCompare")]
    public CompareDocumentsByDossierIdRequestDto DossierToCompare { get; set; }
}
