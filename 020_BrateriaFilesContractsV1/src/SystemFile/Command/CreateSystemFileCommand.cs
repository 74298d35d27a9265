/*
 * MediatR command wrapping one system-file creation request under JSON key "file"; its handler
 * returns no value.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Files.Contracts.V1.SystemFile.Dto;

namespace Brateria.Files.Contracts.V1.SystemFile.Command;

public record CreateSystemFileCommand : IRequest
{
    [Required]
    [JsonPropertyName("file")]
    public CreateSystemFileRequestDto File { get; set; }
}
