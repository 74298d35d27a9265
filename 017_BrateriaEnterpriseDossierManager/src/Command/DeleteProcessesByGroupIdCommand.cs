/*
 * MediatR request that takes a group Guid and is answered with a
 * DeleteProcessesByGroupIdResponseDto.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;

namespace Brateria.Enterprise.DossierManager.Contracts.V1.Process.Command;

public record DeleteProcessesByGroupIdCommand : IRequest<DeleteProcessesByGroupIdResponseDto>
{
    /// <summary>
    /// Guid? leaves an absent groupId as null rather than Guid.Empty, so [Required] can flag it.
    /// </summary>
    [Required]
    [JsonPropertyName("groupId")]
    public Guid? GroupId { get; set; }
}
