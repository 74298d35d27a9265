/*
 * Request body selecting documents of a dossier, optionally within a group, with an optional sort
 * field and a sort direction.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public sealed record ValidateDocumentsRequestDto
{
    [Required]
    [JsonPropertyName("dossierId")]
    public int DossierId { get; set; }

    [JsonPropertyName("groupId")]
    public Guid? GroupId { get; set; }

    [Required]
    [JsonPropertyName("documentIds")]
    public List<Guid> DocumentIds { get; set; } = null!;

    [JsonPropertyName("orderByFieldName")]
    public string? OrderByFieldName { get; set; }

    [JsonPropertyName("orderAscending")]
    public bool OrderAscending { get; set; }

    [JsonPropertyName("skipValidationWhenValid")]
    public bool SkipValidationWhenValid { get; set; }
}
