/*
 * MediatR command wrapping the virtualTenant JSON object, answered with an empty
 * UpdateVirtualTenantNameResponseDto; a missing wrapper fails [Required] validation.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Users.Contracts.V1.VirtualTenant.Dto;
using MediatR;

namespace Brateria.Users.Contracts.V1.VirtualTenant.Command;

public record UpdateVirtualTenantNameCommand : IRequest<UpdateVirtualTenantNameResponseDto>
{
    [Required]
    [JsonPropertyName("virtualTenant")]
    public UpdateVirtualTenantNameRequestDto? VirtualTenant { get; set; }
}
