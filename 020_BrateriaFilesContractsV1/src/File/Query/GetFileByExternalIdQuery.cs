using System.ComponentModel.DataAnnotations;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Brateria.Files.Contracts.V1.File.Dto;

namespace Brateria.Files.Contracts.V1.File.Query;

/// <summary>
/// Represents a query request to retrieve a specific file by its external identifier.
/// </summary>
public record GetFileByExternalIdQuery : IRequest<GetFileResponseDto>
{
    /// <summary>
    /// Gets or sets the external globally unique identifier (GUID) of the file to retrieve.
    /// This ID is typically assigned by an external system or integration partner.
    /// </summary>
    /// <value>
    /// A <see cref="Guid" /> representing the external identifier, or <c>null</c> if not provided.
    /// </value>
    /// <example>
    /// A typical external ID might look like: <c>"987e6543-e21c-43d3-a789-426614174000"</c>
    /// </example>
    [Required]
    [FromQuery(Name = "externalId")]
    public Guid? ExternalId { get; set; }
}
