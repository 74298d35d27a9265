/*
 * A MediatR request with no response type that wraps a single group update payload under the JSON
 * key "group".
 */
namespace Brateria.Users.Contracts.V1.Group.Command;

using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;

public class UpdateGroupCommand : IRequest
{
  [Required]
  [JsonPropertyName("group")]
  public Brateria.Users.Contracts.V1.Group.Dto.UpdateGroupRequestDto Group { get; set; } = null!;
}
