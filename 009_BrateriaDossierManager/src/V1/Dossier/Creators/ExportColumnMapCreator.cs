using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.DossierExport.Dto;
using Brateria.Dossiers.Contracts.V1.DossierExport.Enums;
using Brateria.Files.Contracts.V1.File.Dto;

namespace Brateria.DossierManager.V1.Dossier.Creators;

/// <summary>
/// Converts the caller's inventory column map into the dossier export's, entry by entry, keeping
/// every key; the reverse of the Dossiers service's files column map creator. A null map gives a
/// null result.
/// </summary>
[ScopedLifetime]
public class ExportColumnMapCreator : ICreator<Dictionary<string, InventoryListColumnDefDto>, Dictionary<string, DossierExportColumnDefinitionDto>>
{
    public ValueTask<Dictionary<string, DossierExportColumnDefinitionDto>> CreateAsync(Dictionary<string, InventoryListColumnDefDto> source)
    {
        if (source == null)
        {
            return ValueTask.FromResult<Dictionary<string, DossierExportColumnDefinitionDto>>(null!);
        }

        var result = new Dictionary<string, DossierExportColumnDefinitionDto>(source.Count);
        foreach (var column in source)
        {
            result[column.Key] = new DossierExportColumnDefinitionDto
            {
                HeaderName = column.Value.HeaderName,
                PropertyName = (DossierExportInventoryListField)column.Value.PropertyName
            };
        }

        return ValueTask.FromResult(result);
    }
}
