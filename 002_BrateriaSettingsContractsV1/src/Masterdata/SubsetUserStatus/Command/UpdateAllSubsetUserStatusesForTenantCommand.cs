/*
 * MediatR command with no result that wraps a tenant's subset user status update; its payload sits
 * under the JSON property "tenant".
 */
using MediatR;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;
using Brateria.Settings.Contracts.V1.Masterdata.SubsetUserStatus.Dto;

namespace Brateria.Settings.Contracts.V1.Masterdata.SubsetUserStatus.Command;

public record UpdateAllSubsetUserStatusesForTenantCommand: IRequest
{
    [Required]
    [JsonPropertyName("tenant")]
    public UpdateAllSubsetUserStatusesForTenantRequestDto Tenant { get; init; }
}
