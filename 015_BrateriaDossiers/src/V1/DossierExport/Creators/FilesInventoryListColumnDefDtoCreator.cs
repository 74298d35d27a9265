/*
 * Copies a column definition for export, keeping the header name and casting the property name to
 * the Files InventoryListField by numeric value, so both enums must keep the same numbering.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.DossierExport.Dto;
using Brateria.Files.Contracts.V1.File.Dto;

namespace Brateria.Dossiers.V1.DossierExport.Creators;

[ScopedLifetime]
public class FilesInventoryListColumnDefDtoCreator : ICreator<DossierExportColumnDefinitionDto, InventoryListColumnDefDto>
{
    public ValueTask<InventoryListColumnDefDto> CreateAsync(DossierExportColumnDefinitionDto source)
    {
        return new ValueTask<InventoryListColumnDefDto>(new InventoryListColumnDefDto()
        {
            HeaderName = source.HeaderName,
            PropertyName = (Files.Contracts.V1.Document.Enums.InventoryListField)source.PropertyName
        });
    }
}
