/*
 * MediatR request with no response value, wrapping an UpdateProcessTagsDto under the JSON name
 * "process".
 */
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;
using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;
using MediatR;

namespace Brateria.Enterprise.DossierManager.Contracts.V1.Process.Command;

public record UpdateProcessTagsCommand : IRequest
{
    /// <summary>
    /// The property is null until set, since default! only silences the nullable warning.
    /// </summary>
    [Required]
    [JsonPropertyName("process")]
    public UpdateProcessTagsDto Process { get; set; } = default!;
}
