/*
 * Builds a new, unsaved document entity from an upload request. It first checks that the dossier
 * id, file name and hash are present, then asks the signed-in user provider for the uploader and
 * checks any metadata JSON. It then fills the entity from the request, the timestamp provider and
 * a fresh Guid, and attaches one original-file record before returning it.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Utils;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Dossiers.Providers;

namespace Brateria.Dossiers.V1.Document.Creators;

[ScopedLifetime]
internal sealed class CreateDocumentCreator : ICreator<CreateDocumentRequestDto, Domain.Entities.Document>
{
    /// <summary>
    /// UploadedAt is read from this injected provider, so the upload time follows whatever clock
    /// the provider exposes.
    /// </summary>
    private readonly ITimestampProvider _timestampProvider;
    private readonly ISignedInUserProvider _currentUserProvider;
    private readonly ILogger<CreateDocumentCreator> _logger;

    public CreateDocumentCreator(ITimestampProvider timestampProvider,
        ISignedInUserProvider currentUserProvider,
        ILogger<CreateDocumentCreator> logger)
    {
        _timestampProvider = timestampProvider ?? throw new ArgumentNullException(nameof(timestampProvider));
        _currentUserProvider = currentUserProvider ?? throw new ArgumentNullException(nameof(currentUserProvider));
        _logger = logger;
    }
    
    public async ValueTask<Domain.Entities.Document> CreateAsync(CreateDocumentRequestDto source)
    {
        // These checks run before any provider call. A request missing DossierId, FileName or
        // DocumentHash fails with RequiredPropertyIsNullException naming that property, and no
        // user lookup happens.
        if (!source.DossierId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(source.DossierId));
        }

        if (source.FileName == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.FileName));
        }

        if (source.DocumentHash == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.DocumentHash));
        }
        
        var currentUser = await _currentUserProvider.GetAsync();

        if(source.MetadataFields != null)
        {
            // An exception thrown by JsonUtils.IsValidJson is logged and rethrown as an
            // ArgumentException that carries it as the inner exception. A null MetadataFields
            // skips the check entirely.
            try
            {
                if(!JsonUtils.IsValidJson(source.MetadataFields))
                    _logger.LogError("Json is not valid while creating document");
            }
            catch (Exception e)
            {
                _logger.LogError("Json is not valid while creating document");
                throw new ArgumentException("MetadataFields must contain valid JSON while creating document", e);
            }
        }
        
        // Only the last extension is dropped, while OriginalFileName keeps the full input. For
        // example, "report.final.pdf" gives FileName "report.final" and OriginalFileExtension
        // ".pdf", and a name with no extension such as "README" is kept as "README".
        var documentName = Path.HasExtension(source.FileName)
            ? Path.GetFileNameWithoutExtension(source.FileName)
            : source.FileName;
        // State starts at New and IsDeduplicated at null. OrderIndex -1 marks the document as not
        // yet ordered, and DocumentCreator reports CanMove as false for exactly that value.
        var documentDto = new Domain.Entities.Document
        {
            Id = Guid.NewGuid(),
            State = DocumentState.New,
            DossierId = source.DossierId.Value,
            FileName = documentName,
            OriginalFileName = source.FileName,
            UploadedByUserId = currentUser.Id,
            UploadedAt = _timestampProvider.UtcNow,
            DocumentHash = source.DocumentHash,
            OriginalFileExtension = Path.GetExtension(source.FileName),
            OrderIndex = -1,
            IsDeduplicated = null,
            IsRemoved = false,
            MetadataFields = source.MetadataFields
        };

        // A new upload is its own root, so RootDocumentId takes the Guid generated just above. It
        // has to be set after the initializer, because the Id exists only once the object is
        // built.
        documentDto.RootDocumentId = documentDto.Id;
        // Each new document gets a single File of type OriginalFile, linked by the same
        // DocumentId. Its Extension is computed the same way as OriginalFileExtension.
        documentDto.Files.Add(new Domain.Entities.File
        {
            DocumentId = documentDto.Id,
            Extension = Path.GetExtension(source.FileName),
            FileType = FileType.OriginalFile,
        });

        return documentDto;
    }
}
