/*
 * MediatR request that targets the processes under one group Guid; its handler returns a
 * DeleteProcessesByGroupIdResponseDto.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Enterprise.External.Contracts.V1.Process.Dto;

namespace Brateria.Enterprise.External.Contracts.V1.Process.Command;

public record DeleteProcessesByGroupIdCommand : IRequest<DeleteProcessesByGroupIdResponseDto>
{
    /// <summary>
    /// Nullable, so an omitted "groupId" stays null and fails [Required].
    /// </summary>
    [Required]
    [JsonPropertyName("groupId")]
    public Guid? GroupId { get; set; }
}
