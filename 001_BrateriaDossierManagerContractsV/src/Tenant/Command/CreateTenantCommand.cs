/*
 * MediatR command answered with CreateTenantResponseDto, wrapping the tenant payload under the
 * JSON key "tenant". Required only checks that the nested object is present.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.DossierManager.Contracts.V1.Tenant.Dto;

namespace Brateria.DossierManager.Contracts.V1.Tenant.Command;

public record CreateTenantCommand : IRequest<CreateTenantResponseDto>
{
    [Required]
    [JsonPropertyName("tenant")]
    public CreateTenantRequestDto Tenant { get; set; }
}
