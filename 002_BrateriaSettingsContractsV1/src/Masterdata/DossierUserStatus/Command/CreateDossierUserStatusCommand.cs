/*
 * A MediatR request with no response value that carries the fields needed to create a dossier user
 * status; each property is read from and written to its camelCase JSON key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Brateria.Settings.Contracts.V1.Masterdata.Enums;

namespace Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Command;

public record CreateDossierUserStatusCommand : IRequest
{
    [JsonPropertyName("displayType")]
    public DisplayType DisplayType { get; init; }

    [Required]
    [JsonPropertyName("isActive")]
    public bool IsActive { get; init; }

    [Required]
    [JsonPropertyName("withDate")]
    public bool WithDate { get; init; }

    /// <summary>
    /// The `required` modifier makes System.Text.Json reject a payload without `value`, while
    /// [Required] also rejects null or an empty string.
    /// </summary>
    [Required]
    [JsonPropertyName("value")]
    public required string Value { get; init; }

    [Required]
    [JsonPropertyName("virtualTenantId")]
    public Guid VirtualTenantId { get; init; }
}
