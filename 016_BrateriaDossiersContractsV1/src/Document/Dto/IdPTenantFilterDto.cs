/*
 * Pairs an IdP tenant id with an optional name; MonitorFilterResponseDto lists these as filter
 * choices.
 */
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public class IdPTenantFilterDto
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }
};
