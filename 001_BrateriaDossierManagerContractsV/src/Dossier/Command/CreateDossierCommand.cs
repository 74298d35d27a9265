/*
 * MediatR request carrying a dossier creation payload; sending it yields a
 * CreateDossierResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.DossierManager.Contracts.V1.Dossier.Dto;

namespace Brateria.DossierManager.Contracts.V1.Dossier.Command;

public record CreateDossierCommand : IRequest<CreateDossierResponseDto>
{
    /// <summary>
    /// Serialized as "dossier"; the null! initializer only silences nullable warnings.
    /// </summary>
    [Required]
    [JsonPropertyName("dossier")]
    public CreateDossierRequestDto Dossier { get; set; } = null!;
}
