/*
 * A MediatR request fetching a dossier by case id, answered with GetDossierResponseDto, with the
 * caller's EXTSYS user, tenant ids and groups under their JSON names.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using MediatR;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Query;

public record GetDossierByCaseIdQuery : IRequest<GetDossierResponseDto>
{
    [Required] [JsonPropertyName("caseId")] public required string CaseId { get; init; }
    [Required] [JsonPropertyName("EXTSYS_username")] public required string EXTSYS_Username { get; init; }
    [Required] [JsonPropertyName("EXTSYS_idPTenantId")] public required Guid EXTSYS_IdPTenantId { get; init; }
    /// <summary>
    /// Only the virtual tenant is optional; every other member is marked required and must be set
    /// when the query is constructed.
    /// </summary>
    [JsonPropertyName("EXTSYS_virtualTenantId")] public Guid? EXTSYS_VirtualTenantId { get; init; }
    [Required] [JsonPropertyName("EXTSYS_groups")] public required List<string> EXTSYS_Groups { get; set; }
}
