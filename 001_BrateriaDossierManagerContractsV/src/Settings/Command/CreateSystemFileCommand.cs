/*
 * Wraps the file-creation details in a MediatR request whose handler returns a
 * CreateSystemFileResponseDto; the file field is required.
 */
using Brateria.DossierManager.Contracts.V1.Settings.Dto;
using MediatR;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.Settings.Command;

public record CreateSystemFileCommand : IRequest<CreateSystemFileResponseDto>
{
    [Required]
    [JsonPropertyName("file")]
    public CreateSystemFileRequestDto File { get; set; }
}
