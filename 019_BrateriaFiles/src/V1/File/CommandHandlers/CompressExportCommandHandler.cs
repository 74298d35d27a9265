/*
 * Turns a dossier's export folder into a zip file. The folder is zipped without compression and
 * then deleted. If the zip is larger than 2 GiB and parts are allowed, it is cut into numbered
 * parts and the whole zip is removed. The response reports the export name, the total zip size,
 * whether parts were made, and how many. The export folder is found below
 * FilesRoot/tenant/dossier/Exports, with the tenant taken from VirtualTenantId or from the
 * signed-in user.
 */
using System.Globalization;
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Files.Configuration;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.DbModel;
using Brateria.Files.Providers;
using Brateria.Files.V1.File.QueryHandlers;

namespace Brateria.Files.V1.File.CommandHandlers;

public sealed class CompressExportCommandHandler : IRequestHandler<CompressExportCommand, CompressExportResponseDto>
{
    private readonly ISignedInUserProvider _signedInUserProvider;
    private readonly FileSettings _fileSettings;
    private readonly ILogger<GetExportDownloadQueryHandler> _logger;

    public CompressExportCommandHandler(ISignedInUserProvider signedInUserProvider, FileSettings fileSettings, ILogger<GetExportDownloadQueryHandler> logger)
    {
        _signedInUserProvider = signedInUserProvider;
        _fileSettings = fileSettings;
        _logger = logger;
    }

    public async Task<CompressExportResponseDto> Handle(CompressExportCommand request, CancellationToken cancellationToken)
    {
        if (request.Export == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Export));
        }

        if (request.Export.FileName == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Export.FileName));
        }

        // A VirtualTenantId takes priority; the signed-in user is only looked up when it is
        // absent.
        var tenantId = request.Export.VirtualTenantId;

        if (tenantId == null)
        {
            DbModel.User? signedInUser = await _signedInUserProvider.GetAsync();

            if (signedInUser == null)
            {
                throw new RequiredPropertyIsNullException(nameof(signedInUser));
            }

            tenantId = signedInUser.Tenant.ExternalId;
        }

        var exportsFolder = Path.Combine(_fileSettings.FilesRoot, tenantId.Value.ToString(), request.Export.DossierId.ToString(new CultureInfo("nl-NL")), "Exports");
        // This ResolveExportPath also rejects ".", so the whole Exports folder can never be zipped
        // and then deleted.
        var sourceFolder = ResolveExportPath(exportsFolder, request.Export.FileName);
        // The zip is written next to the source folder, so name "Export1" gives "Export1.zip"
        // inside the Exports folder.
        var zipFilePath = sourceFolder + ".zip";

        // With includeBaseDirectory false, entries are stored relative to the export folder.
        // NoCompression stores the files as they are.
        System.IO.Compression.ZipFile.CreateFromDirectory(sourceFolder, zipFilePath, System.IO.Compression.CompressionLevel.NoCompression, includeBaseDirectory: false);
        // After zipping, the source folder and its contents are deleted, so only the zip (or its
        // parts) remains.
        Directory.Delete(sourceFolder, true);

        var zipFile = new FileInfo(zipFilePath);

        int? partCount = null;

        // 2 GiB, which is 2,147,483,648 bytes.
        const long exportSizeLimit = 2L * 1024L * 1024L * 1024L; // 2GB

        // BlockZipParts keeps a single zip of any size. FileInfo reads Length here and caches it,
        // so the size reported later is still the full zip size after the file is deleted.
        if (zipFile.Length > exportSizeLimit && !request.Export.BlockZipParts)
        {
            // For example, a 5 GiB zip becomes .001 and .002 of 2 GiB each plus .003 of 1 GiB, so
            // partCount is 3.
            partCount = await SplitZipFile(zipFilePath, exportSizeLimit);
            // Remove original zip file
            System.IO.File.Delete(zipFilePath);

            // In this branch IsZipParts is always true and FileSize is the size of the full zip,
            // not of a single part.
            return new CompressExportResponseDto
            {
                FileName = request.Export.FileName,
                FileSize = zipFile.Length,
                IsZipParts = zipFile.Length > exportSizeLimit,
                PartCount = partCount
            };
        }

        // A single zip: PartCount stays null.
        return new CompressExportResponseDto
        {
            FileName = request.Export.FileName,
            FileSize = zipFile.Length,
            IsZipParts = false,
            PartCount = partCount
        };
    }

    private static string ResolveExportPath(string exportsFolder, string folderName)
    {
        var basePath = Path.GetFullPath(exportsFolder);
        var fullPath = Path.GetFullPath(Path.Combine(basePath, folderName));
        var relativePath = Path.GetRelativePath(basePath, fullPath);

        if (relativePath == "." || relativePath == ".." || relativePath.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal) || Path.IsPathRooted(relativePath))
        {
            throw new ArgumentException("The folder must be located within the export folder.", nameof(folderName));
        }

        return fullPath;
    }

    /// <summary>
    /// Copies the zip into numbered part files of at most maxPartSize bytes each, reading through a
    /// 1 MiB buffer. Joining the parts in number order gives back the original bytes. The part
    /// suffix has at least three digits, so part 1000 would be ".1000".
    /// </summary>
    private static async Task<int> SplitZipFile(string zipFilePath, long maxPartSize)
    {
        const int bufferSize = 1024 * 1024; // 1MB buffer
        var buffer = new byte[bufferSize];
        int partNumber = 1;
        int partCount = 0;

        await using var sourceStream = new FileStream(zipFilePath, FileMode.Open, FileAccess.Read);

        // The check is made before each part is created, so a file whose length is an exact
        // multiple of maxPartSize gets no empty trailing part.
        while (sourceStream.Position < sourceStream.Length)
        {
            string partFilePath = $"{zipFilePath}.{partNumber:D3}"; // e.g., file.zip.001

            await using var partStream = new FileStream(partFilePath, FileMode.Create, FileAccess.Write);

            long remainingBytes = maxPartSize;

            while (remainingBytes > 0)
            {
                // Reads stop at the part limit, so a part never exceeds maxPartSize even when the
                // limit is not a multiple of the buffer size.
                int bytesToRead = (int)Math.Min(bufferSize, remainingBytes);
                int bytesRead = await sourceStream.ReadAsync(buffer.AsMemory(0, bytesToRead));
                // Only the last part ends early here, when the source runs out.
                if (bytesRead == 0) break; // End of file

                await partStream.WriteAsync(buffer.AsMemory(0, bytesRead));
                remainingBytes -= bytesRead;
            }

            partNumber++;
            partCount++;
        }

        return partCount;
    }
}
