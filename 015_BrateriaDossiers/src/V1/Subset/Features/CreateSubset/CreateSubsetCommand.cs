namespace Brateria.Dossiers.V1.Subset.Features.CreateSubset;

using Contracts.V1.Subset.Dto;
using MediatR;

/// <summary>
/// The internal create command: the API fills the dossier and name from the client's contract
/// command and the user and tenant from the signed-in identity.
/// </summary>
public record CreateSubsetCommand : IRequest<CreateSubsetResponseDto>
{
    public int? DossierId { get; set; }

    public string? SubsetName { get; set; }

    public int? UserId { get; set; }

    public int? TenantId { get; set; }
}
