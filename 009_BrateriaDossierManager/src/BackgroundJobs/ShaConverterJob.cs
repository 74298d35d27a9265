/*
 * Recomputes the SHA-256 hash of each document's original file in a dossier and stores it when it
 * differs from the saved hash. For each document, the file service resolves the stored file's
 * external ID, the storage service loads the content, and HashProvider hashes it. Email documents
 * are skipped. An error on one document is logged, so the other documents are still processed.
 */
using Microsoft.Extensions.Logging;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.DossierManager.Abstractions;
using Brateria.Files.Services;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Files.Contracts.V1.File.Query;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Providers;

namespace Brateria.DossierManager.BackgroundJobs;

public class ShaConverterJob(IDocumentRepository documentRepository, IFileStorageService fileStorageService, ILogger<ShaConverterJob> logger, IFileService fileService)
{
    private readonly IDocumentRepository _documentRepository = documentRepository;
    private readonly IFileStorageService _fileStorageService = fileStorageService;
    private readonly ILogger<ShaConverterJob> _logger = logger;
    private readonly IFileService _fileService = fileService;

    /// <summary>
    /// Compared case-insensitively against the stored original extension, so ".EML" also matches.
    /// </summary>
    private readonly string[] _emailExtensions = new[] { ".msg", ".eml" };

    public async Task ExecuteAsync(int dossierId, CancellationToken cancellationToken)
    {
        var documents = await _documentRepository.GetDocumentsByDossierIdAsync(dossierId);

        foreach (var document in documents)
        {
            if (!string.IsNullOrEmpty(document.OriginalFileExtension) && _emailExtensions.Any(ext => ext.Equals(document.OriginalFileExtension, StringComparison.OrdinalIgnoreCase)))
            {
                _logger.LogInformation("Skipping SHA conversion for document {DocumentId} due to email file type.", document.Id);
                continue;
            }

            // Errors in this block, including a missing file record or empty content, affect only
            // the current document.
            try
            {
                //Get file from storage
                var fileDto = await _fileService.GetFile(Dossiers.Contracts.V1.File.Enums.FileType.OriginalFile, document.Id);

                var query = new GetFileByExternalIdQuery
                {
                    ExternalId = fileDto.FileExternalId
                };

                var fileResponse = await _fileStorageService.GetFileAsync(query);

                // A missing response or missing content is turned into an exception, so the catch
                // logs it for this document only.
                if (fileResponse == null || fileResponse.FileContent == null)
                {
                    throw new RequiredPropertyIsNullException(nameof(GetFileResponseDto));
                }

                //Convert to Sha256
                var currentHash = await HashProvider.ProvideSha256HashAsync(fileResponse.FileContent, cancellationToken);

                // The comparison ignores letter case, so a hash stored in different case is not
                // rewritten. Only a changed hash causes a repository write, and that write also
                // receives the dossier ID.
                if (!string.Equals(document.DocumentHash, currentHash, StringComparison.OrdinalIgnoreCase))
                {
                    // The in-memory entity is updated as well as the stored row.
                    document.DocumentHash = currentHash;
                    await _documentRepository.UpdateDocumentHash(document.Id, currentHash, dossierId);
                    _logger.LogInformation("Updated document {DocumentId} with new SHA256 hash.", document.Id);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error processing document {DocumentId} for dossier {DossierId}.", document.Id, dossierId);
            }
        }
        _logger.LogInformation("Completed SHA conversion for dossier {DossierId}.", dossierId);
    }
}
