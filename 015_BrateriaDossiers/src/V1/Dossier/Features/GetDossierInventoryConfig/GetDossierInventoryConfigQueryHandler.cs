using MediatR;
using Brateria.Dossiers.Contracts.V1.Inventory.Dto;
using Brateria.Dossiers.Contracts.V1.Inventory.Query;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Dossier.Features.GetDossierInventoryConfig;

internal sealed class GetDossierInventoryConfigQueryHandler : IRequestHandler<GetInventoryConfigQuery, GetInventoryConfigResponseDto>
{
    private readonly IDossierRepository _dossierRepository;

    public GetDossierInventoryConfigQueryHandler(IDossierRepository dossierRepository)
    {
        _dossierRepository = dossierRepository;
    }

    public async Task<GetInventoryConfigResponseDto> Handle(GetInventoryConfigQuery request, CancellationToken cancellationToken)
    {
        // A null result becomes an empty map, so ColumnMap is never null, even for a dossier
        // without stored inventory columns.
        var columnMap = await _dossierRepository.GetInventoryConfigAsync(request.DossierId)
                        ?? new Dictionary<string, InventoryListColumnDefDto>();

        return new GetInventoryConfigResponseDto { ColumnMap = columnMap };
    }
}
