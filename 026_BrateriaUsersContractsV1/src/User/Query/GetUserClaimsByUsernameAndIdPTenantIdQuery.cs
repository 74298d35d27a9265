/*
 * MediatR request wrapping the user JSON object; [Required] on the nullable wrapper lets model
 * validation reject a body that omits it.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Users.Contracts.V1.User.Dto;
using MediatR;

namespace Brateria.Users.Contracts.V1.User.Query;

public record GetUserClaimsByUsernameAndIdPTenantIdQuery : IRequest<GetUserClaimsByUsernameAndIdPTenantIdResponseDto>
{
    [Required]
    [JsonPropertyName("user")]
    public GetUserClaimsByUsernameAndIdPTenantIdRequestDto? User { get; set; }
}
