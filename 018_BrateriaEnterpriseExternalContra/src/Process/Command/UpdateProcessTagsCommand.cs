/*
 * MediatR request with no return value that carries an UpdateProcessTagsDto under the JSON key
 * "process".
 */
using MediatR;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Enterprise.External.Contracts.V1.Process.Dto;

namespace Brateria.Enterprise.External.Contracts.V1.Process.Command;

public record UpdateProcessTagsCommand : IRequest
{
    /// <summary>
    /// [Required] validation rejects the request when this payload is null.
    /// </summary>
    [Required]
    [JsonPropertyName("process")]
    public UpdateProcessTagsDto? Process { get; set; }
}
