/*
 * Lists the choices a client can filter the monitor view by: document states in three groups, plus
 * virtual and IdP tenants.
 */
using Brateria.Dossiers.Contracts.V1.Document.Enums;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public class MonitorFilterResponseDto
{
    [JsonPropertyName("states")]
    public IEnumerable<DocumentState>? States { get; set; }

    [JsonPropertyName("processStates")]
    public IEnumerable<DocumentState>? ProcessStates { get; set; }

    [JsonPropertyName("errorStates")]
    public IEnumerable<DocumentState>? ErrorStates { get; set; }

    /// <summary>
    /// Items are VirtualTenantFilterDto and IdPTenantFilterDto; like the state lists, each of these
    /// lists may be null.
    /// </summary>
    [JsonPropertyName("virtualTenants")]
    public IEnumerable<VirtualTenantFilterDto>? VirtualTenants { get; set; }

    [JsonPropertyName("idpTenants")]
    public IEnumerable<IdPTenantFilterDto>? IdPTenants { get; set; }
};
