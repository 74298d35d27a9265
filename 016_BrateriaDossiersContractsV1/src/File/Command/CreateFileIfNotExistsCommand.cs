using MediatR;
using Brateria.Dossiers.Contracts.V1.File.Dto;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.File.Command;

/// <summary>
/// Represents a command to create a new file if it does not already exist.
/// </summary>
public record CreateFileIfNotExistsCommand : IRequest<CreateFileIfNotExistsResponseDto>
{
    /// <summary>
    /// null! only silences nullability warnings; [Required] makes validation reject a missing or
    /// null "file".
    /// </summary>
    [Required, JsonPropertyName("file")]
    public CreateFileIfNotExistsRequestDto File { get; set; } = null!;
}
