/*
 * Builds a files-service command that creates an inventory list from an inventory response. Each
 * inventory item is converted through the injected item creator, and the response's tenant id is
 * passed on as the virtual tenant id.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Contracts.V1.File.Dto;

namespace Brateria.Dossiers.V1.DossierExport.Creators;

[ScopedLifetime]
public class CreateInventoryListCommandCreator : ICreator<CreateInventoryResponseDto, CreateInventoryListCommand>
{
    private readonly ICreator<Contracts.V1.Dossier.Dto.InventoryItemDto, Files.Contracts.V1.File.Dto.InventoryItemDto> _filesInventoryItemDtoCreator;

    public CreateInventoryListCommandCreator(ICreator<Contracts.V1.Dossier.Dto.InventoryItemDto, Files.Contracts.V1.File.Dto.InventoryItemDto> filesInventoryItemDtoCreator)
    {
        _filesInventoryItemDtoCreator = filesInventoryItemDtoCreator;
    }

    /// <summary>
    /// A null Inventory throws RequiredPropertyIsNullException instead of sending a command with no
    /// items; an empty inventory produces an empty list.
    /// </summary>
    public async ValueTask<CreateInventoryListCommand> CreateAsync(CreateInventoryResponseDto source)
        => new()
        {
            Request = new CreateInventoryListRequestDto
            {
                Inventory =
                    source.Inventory is null
                        ? throw new RequiredPropertyIsNullException(nameof(source.Inventory))
                        : await source.Inventory.SelectAsync(async i => await _filesInventoryItemDtoCreator.CreateAsync(i)),
                VirtualTenantId = source.TenantId
            }
        };
}
