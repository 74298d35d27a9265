using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.AskReply.Contracts.V1.SearchQuery.Enums;

namespace Brateria.AskReply.Contracts.V1.SearchQuery.Dto;

/// <summary>
/// An action to run at one phase of a search query.
/// </summary>
public record ActionPayloadDto
{
    [Required]
    [JsonPropertyName("type")]
    public ActionPayloadType Type { get; set; }
}
