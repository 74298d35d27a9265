/*
 * Writes an xlsx inventory list into a subfolder of a dossier's Exports folder. It checks the
 * request, its inventory, dossier id, folder root and a non-empty column map. It then finds the
 * tenant from VirtualTenantId or the signed-in user, resolves the destination folder, and hands
 * the inventory and column map to the inventory list service. The response it returns carries no
 * data.
 */
using System.Globalization;
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Files.Configuration;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.Providers;
using Brateria.Files.Services;

namespace Brateria.Files.V1.File.CommandHandlers;

public class CreateInventoryListCommandHandler : IRequestHandler<CreateInventoryListCommand, CreateInventoryListResponseDto>
{
    private readonly IInventoryListService _inventoryListService;
    private readonly FileSettings _fileSettings;
    private readonly ISignedInUserProvider _signedInUserProvider;

    public CreateInventoryListCommandHandler(IInventoryListService inventoryListService, FileSettings fileSettings, ISignedInUserProvider signedInUserProvider)
    {
        _inventoryListService = inventoryListService;
        _fileSettings = fileSettings;
        _signedInUserProvider = signedInUserProvider;
    }

    public async Task<CreateInventoryListResponseDto> Handle(CreateInventoryListCommand request, CancellationToken cancellationToken)
    {
        if (request.Request == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Request));
        }

        if (request.Request.Inventory == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Request.Inventory));
        }

        if (request.Request.DossierId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Request.DossierId));
        }

        if (request.Request.FolderRoot == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Request.FolderRoot));
        }

        // An empty column map is rejected the same way as a missing one.
        if (request.Request.ColumnMap == null || request.Request.ColumnMap.Count == 0)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Request.ColumnMap));
        }

        // No system file is looked up here, so the service always receives null for it.
        Contracts.V1.SystemFile.Dto.GetSystemFileResponseDto? systemFile = null;

        var tenantId = request.Request.VirtualTenantId;

        // The signed-in user's tenant ExternalId is used only when no VirtualTenantId is given.
        if (tenantId == null)
        {
            var user = await _signedInUserProvider.GetAsync();

            tenantId = user.Tenant.ExternalId;
        }
        // The dossier id is formatted with nl-NL so the folder path matches the one used by the
        // other export handlers.
        var exportsFolder = Path.Combine(_fileSettings.FilesRoot, tenantId.Value.ToString(), request.Request.DossierId.Value.ToString(new CultureInfo("nl-NL")), "Exports");
        // This check rejects folders outside the exports folder but allows "." itself, so the list
        // may be written straight into Exports.
        var destinationFolder = ResolveExportPath(exportsFolder, request.Request.FolderRoot);

        var columnMap = request.Request.ColumnMap;

        await _inventoryListService.CreateXlsxInventoryListAsync(request.Request.Inventory, destinationFolder, systemFile, columnMap);

        // The list is written to disk by the service; the response carries no path or name.
        return new CreateInventoryListResponseDto();
    }

    /// <summary>
    /// Rejects a folder whose path relative to the exports folder is "..", starts with "../", or is
    /// rooted. An empty or "." folder name resolves to the exports folder itself.
    /// </summary>
    private static string ResolveExportPath(string exportsFolder, string folderName)
    {
        var basePath = Path.GetFullPath(exportsFolder);
        var fullPath = Path.GetFullPath(Path.Combine(basePath, folderName));
        var relativePath = Path.GetRelativePath(basePath, fullPath);

        if (relativePath == ".." || relativePath.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal) || Path.IsPathRooted(relativePath))
        {
            throw new ArgumentException("The folder must be located within the export folder.", nameof(folderName));
        }

        return fullPath;
    }
}
