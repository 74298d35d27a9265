/*
 * MediatR query carrying a nullable external Guid and answered with a system-file response;
 * Required marks a null Guid invalid.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Files.Contracts.V1.SystemFile.Dto;

namespace Brateria.Files.Contracts.V1.SystemFile.Query;

public record GetSystemFileQuery : IRequest<GetSystemFileResponseDto>
{
    [Required]
    [JsonPropertyName("externalId")]
    public Guid? ExternalId { get; set; }
}
