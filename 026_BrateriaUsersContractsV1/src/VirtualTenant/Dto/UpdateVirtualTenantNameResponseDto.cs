/*
 * An empty answer carrying no data, returned for a name update.
 */
namespace Brateria.Users.Contracts.V1.VirtualTenant.Dto;

public record UpdateVirtualTenantNameResponseDto;
