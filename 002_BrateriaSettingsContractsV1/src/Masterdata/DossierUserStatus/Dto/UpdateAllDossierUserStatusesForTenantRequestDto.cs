/*
 * A request body that pairs one tenant id with a read-only collection of master-data update items
 * for that tenant's dossier user statuses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Mvc;
using Brateria.Settings.Contracts.V1.Masterdata.Dto;
using Brateria.Settings.Contracts.V1.Masterdata.Enums;

namespace Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Dto;

public record UpdateAllDossierUserStatusesForTenantRequestDto
{
    /// <summary>
    /// Because the type is nullable, an omitted `tenantId` stays null and fails [Required] instead
    /// of binding as Guid.Empty.
    /// </summary>
    [Required]
    [JsonPropertyName("tenantId")]
    public Guid? TenantId { get; init; }

    /// <summary>
    /// [Required] only rejects a null collection, so an empty list still passes validation.
    /// </summary>
    [Required]
    [JsonPropertyName("dossierUserStatuses")]
    public IReadOnlyCollection<UpdateMasterdataRequestDto> DossierUserStatuses { get; init; }
}
