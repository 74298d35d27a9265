/*
 * Payload for updating a tenant's subset user statuses in one call. It holds the tenant id and a
 * read-only collection of key and value entries, and it reuses the generic masterdata update DTO
 * for each entry.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;
using Brateria.Settings.Contracts.V1.Masterdata.Dto;

namespace Brateria.Settings.Contracts.V1.Masterdata.SubsetUserStatus.Dto;

public record UpdateAllSubsetUserStatusesForTenantRequestDto
{
    [Required]
    [JsonPropertyName("tenantId")]
    public Guid? TenantId { get; init; }

    [Required]
    [JsonPropertyName("subsetUserStatuses")]
    public IReadOnlyCollection<UpdateMasterdataRequestDto> SubsetUserStatuses { get; init; }
}
