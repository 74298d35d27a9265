namespace Brateria.Dossiers.V1.Dossier.Features.SaveDossierInventoryConfig;

using System.Linq;
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Contracts.V1.Inventory.Command;
using Brateria.Dossiers.Contracts.V1.Inventory.Dto;
using Brateria.Dossiers.Domain.Abstractions;

public class SaveDossierInventoryConfigCommandHandler : IRequestHandler<SaveInventoryConfigCommand, SaveInventoryConfigResponseDto>
{
    private readonly IDossierRepository _dossierRepository;

    public SaveDossierInventoryConfigCommandHandler(IDossierRepository dossierRepository)
    {
        _dossierRepository = dossierRepository;
    }

    public async Task<SaveInventoryConfigResponseDto> Handle(SaveInventoryConfigCommand request, CancellationToken cancellationToken)
    {
        // A null or empty map fails before any write; the message text takes the place of a
        // property name.
        if (request.ColumnMap == null || request.ColumnMap.Count == 0)
        {
            throw new RequiredPropertyIsNullException("columnMap must be provided and non-empty.");
        }

        // Only the values are saved, in the map's enumeration order, and the keys are dropped,
        // e.g. {A: "Name", B: "Size"} saves ["Name", "Size"].
        var columns = request.ColumnMap.Select(kv => kv.Value).ToList();
        await _dossierRepository.SaveInventoryConfigAsync(request.DossierId, columns);

        return new SaveInventoryConfigResponseDto();
    }
}
