/*
 * Converts a column map keyed by string into its Files form, passing each value through the
 * injected column definition creator and keeping the keys unchanged.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.DossierExport.Dto;
using Brateria.Files.Contracts.V1.File.Dto;

namespace Brateria.Dossiers.V1.DossierExport.Creators;

[ScopedLifetime]
public class FilesInventoryListColumnMapCreator : ICreator<Dictionary<string, DossierExportColumnDefinitionDto>, Dictionary<string, InventoryListColumnDefDto>>
{
    private readonly ICreator<DossierExportColumnDefinitionDto, InventoryListColumnDefDto> _columnDefinitionCreator;

    public FilesInventoryListColumnMapCreator(ICreator<DossierExportColumnDefinitionDto, InventoryListColumnDefDto> columnDefinitionCreator)
    {
        _columnDefinitionCreator = columnDefinitionCreator;
    }

    public async ValueTask<Dictionary<string, InventoryListColumnDefDto>> CreateAsync(
        Dictionary<string, DossierExportColumnDefinitionDto> source)
    {
        // A null map gives null rather than an empty dictionary.
        if (source == null)
        {
            return null;
        }

        var result = new Dictionary<string, InventoryListColumnDefDto>(source.Count);
        // Values are converted one after another, each awaited before the next, into a result
        // presized to the source count.
        foreach (var x in source)
        {
            result[x.Key] = await _columnDefinitionCreator.CreateAsync(x.Value);
        }

        return result;
    }
}
