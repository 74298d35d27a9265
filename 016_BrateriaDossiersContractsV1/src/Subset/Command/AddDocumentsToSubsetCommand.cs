/*
 * Wraps an AddDocumentsToSubsetRequestDto, read from the JSON property "subset", in a MediatR
 * request that returns no value.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Subset.Dto;

namespace Brateria.Dossiers.Contracts.V1.Subset.Command;

public record AddDocumentsToSubsetCommand : IRequest
{
    [Required]
    [JsonPropertyName("subset")]
    public AddDocumentsToSubsetRequestDto Subset { get; set; } = null!;
}
