using MediatR;
using Brateria.Users.Contracts.V1.IdPTenant.Dto;
using Brateria.Users.Contracts.V1.IdPTenant.Query;
using Brateria.Users.Providers;

namespace Brateria.Users.V1.IdPTenant.Features.GetIdPId;

/// <summary>
/// Answers the identity provider's tenant id of the virtual tenant in the caller's claims; the
/// provider throws when any link of that chain is missing.
/// </summary>
internal sealed class GetIdPIdQueryHandler : IRequestHandler<GetIdPIdQuery, GetIdPIdResponseDto>
{
    private readonly IIdPIdProviderFactory _idPIdProviderFactory;

    public GetIdPIdQueryHandler(IIdPIdProviderFactory idPIdProviderFactory)
    {
        _idPIdProviderFactory = idPIdProviderFactory;
    }

    public async Task<GetIdPIdResponseDto> Handle(GetIdPIdQuery request, CancellationToken cancellationToken)
    {
        var provider = _idPIdProviderFactory.CreateProvider();

        return new GetIdPIdResponseDto
        {
            Id = await provider.GetId()
        };
    }
}
