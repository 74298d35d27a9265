/*
 * Builds a new Document entity for a child document from a CreateChildDocumentRequestDto, checking
 * required fields first and returning an already completed ValueTask. The entity starts in
 * ImportPending with a fresh Guid and holds one OriginalFile record linked to that Id.
 */
using Microsoft.Extensions.Logging;
using System.Text.Json;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Utils;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.V1.Document.Creators;

[ScopedLifetime]
internal sealed class CreateChildDocumentCreator(
    ITimestampProvider timestampProvider,
    ILogger<CreateChildDocumentCreator> logger) : ICreator<CreateChildDocumentRequestDto, Domain.Entities.Document>
{
    public ValueTask<Domain.Entities.Document> CreateAsync(CreateChildDocumentRequestDto source)
    {
        // DossierId, FileName and DocumentHash must all be non-null; they are checked in that
        // order, and the first missing one throws RequiredPropertyIsNullException naming it.
        if (source.DossierId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.DossierId));
        }

        if (source.FileName is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.FileName));
        }

        if (source.DocumentHash is null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.DocumentHash));
        }

        // For "report.v2.pdf" this gives "report.v2", and Path.GetExtension below gives ".pdf", so
        // FileName plus OriginalFileExtension rebuilds OriginalFileName; a name without an
        // extension is kept as is.
        var documentFileNameWithoutExtension = Path.HasExtension(source.FileName) ? Path.GetFileNameWithoutExtension(source.FileName) : source.FileName;

        if (source.MetadataFields is not null)
        {
            // A false result from IsValidJson is only logged and creation continues; only an
            // exception thrown while checking becomes an ArgumentException, with the original as
            // inner exception.
            try
            {
                if (!JsonUtils.IsValidJson(source.MetadataFields))
                {
                    logger.LogError("Json is not valid while creating child document");
                }
            }
            catch (Exception ex)
            {
                logger.LogError("Json is not valid while creating child document");
                throw new ArgumentException("MetadataFields must contain valid JSON while creating child document", ex);
            }
        }

        // IsDeduplicated starts null, and the Id generated here is reused as the File's DocumentId
        // below.
        var document = new Domain.Entities.Document
        {
            Id = Guid.NewGuid(),
            State = DocumentState.ImportPending,
            DossierId = source.DossierId.Value,
            FileName = documentFileNameWithoutExtension,
            OriginalFileName = source.FileName,
            UploadedByUserId = 1,
            UploadedAt = timestampProvider.UtcNow,
            DocumentHash = source.DocumentHash,
            OriginalFileExtension = Path.GetExtension(source.FileName),
            IsDeduplicated = null,
            TransactionId = source.TransactionId,
            IsUnpacked = source.IsUnpacked,
            MetadataFields = source.MetadataFields
        };

        document.Files.Add(new Domain.Entities.File
        {
            DocumentId = document.Id,
            Extension = Path.GetExtension(source.FileName),
            FileType = FileType.OriginalFile
        });

        // Nothing is awaited, so the result is wrapped in a completed ValueTask.
        return ValueTask.FromResult(document);
    }
}
