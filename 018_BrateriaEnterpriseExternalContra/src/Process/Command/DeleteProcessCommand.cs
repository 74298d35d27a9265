/*
 * MediatR request, returning no value, that targets one process by id; the nullable Id lets
 * [Required] catch a missing "id".
 */
using MediatR;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Enterprise.External.Contracts.V1.Process.Command;

public record DeleteProcessCommand : IRequest
{
    [Required]
    [JsonPropertyName("id")]
    public int? Id { get; set; }

}
