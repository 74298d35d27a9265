/*
 * MediatR request with no response value, carrying a single integer process id.
 */
using MediatR;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Enterprise.DossierManager.Contracts.V1.Process.Command;

public record DeleteProcessCommand : IRequest
{
    /// <summary>
    /// A nullable int lets [Required] catch an absent id, which would otherwise read as 0.
    /// </summary>
    [Required]
    [JsonPropertyName("id")]
    public int? Id { get; set; }
}
