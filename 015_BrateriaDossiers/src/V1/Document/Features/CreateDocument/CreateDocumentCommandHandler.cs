/*
 * Creates a document in an existing dossier and returns its ids. It first checks that the request
 * carries a document and a dossier id, then requires a virtual tenant claim and loads the dossier
 * within that tenant. Next it builds the entity through the creator and, if the file extension is
 * unusable, moves the document to the Failure state and marks it with ".err". It saves the
 * document, optionally sends a separate command that adds it to a subset, and clears the dossier's
 * all-compared flag. Last, it publishes a Created activity and returns the ids.
 */
using System.Diagnostics;
using System.Globalization;
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Extensions;
using Brateria.Core.Providers;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Subset.Command;
using Brateria.Dossiers.Contracts.V1.Subset.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Dossiers.Resources;

namespace Brateria.Dossiers.V1.Document.Features.CreateDocument;

/// <summary>
/// MediatR handler for CreateDocumentCommand; the dependencies are injected and kept in the
/// readonly fields below.
/// </summary>
internal sealed class CreateDocumentCommandHandler : IRequestHandler<CreateDocumentCommand, CreateDocumentResponseDto>
{
    private readonly IDossierRepository _dossierRepository;
    private readonly IDocumentRepository _documentRepository;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
    private readonly ICreator<CreateDocumentRequestDto, Domain.Entities.Document> _documentCreator;
    private readonly ILogger<CreateDocumentCommandHandler> _logger;
    private readonly ISender _sender;
    private readonly IActivityService _activityService;
    private readonly ICorrelationIdProvider _correlationIdProvider;
    
    /// <summary>
    /// Only used to move a document with an unusable extension into DocumentState.Failure.
    /// </summary>
    private readonly IDocumentStateService _stateService;

    public CreateDocumentCommandHandler(IDossierRepository dossierRepository, IDocumentRepository documentRepository, IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider,
        ICreator<CreateDocumentRequestDto, Domain.Entities.Document> dossierCreator, ILogger<CreateDocumentCommandHandler> logger, ISender sender, IActivityService activityService, IDocumentStateService stateService, ICorrelationIdProvider correlationIdProvider)
    {
        _dossierRepository = dossierRepository;
        _documentRepository = documentRepository;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
        _documentCreator = dossierCreator;
        _logger = logger;
        _sender = sender;
        _activityService = activityService;
        _correlationIdProvider = correlationIdProvider;
        _stateService = stateService;
    }

    public async Task<CreateDocumentResponseDto> Handle(CreateDocumentCommand request,
        CancellationToken cancellationToken)
    {
        // Both null checks run before any claim lookup or logging, so a malformed request throws
        // without leaving data-access log entries.
        if (request.Document == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Document));
        }

        if (request.Document.DossierId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Document.DossierId));
        }

        // Measures the whole handling time, which is reported in the debug log just before
        // returning.
        var sw = Stopwatch.StartNew();
        var correlationId = _correlationIdProvider.GetOrCreateCorrelationId();
        var userCustomClaims = _authenticatedCustomClaimsProvider.GetUserClaims();

        // The virtual tenant id scopes the dossier lookup, so without it the call is logged as a
        // failed authorization for user "Unknown" and rejected.
        if (userCustomClaims.VirtualTenantId == null)
        {
            _logger.LogAuthorization("Unknown", "CreateDocument", "Execute", false, _correlationIdProvider, "No virtual tenant ID");
            throw new UnauthorizedAccessException();
        }
        // Only used as the user value in the data-access log entries; it falls back to "Unknown"
        // when no external id is present.
        var userId = userCustomClaims.UserExternalId?.ToString() ?? "Unknown";
        _logger.LogDataAccess(userId, "Dossier", request.Document.DossierId.Value.ToString(CultureInfo.InvariantCulture), "Read", _correlationIdProvider);

        // Retrieve dossier
        var dossier = await _dossierRepository.GetDossierByIdAsync(
            userCustomClaims.VirtualTenantId.Value,
            request.Document.DossierId.Value);
        // The lookup is scoped to the caller's tenant, so a dossier owned by another tenant also
        // ends up here as not found.
        if (dossier is null)
        {
            throw new KeyNotFoundException(
                ExceptionMessages.DossierWithIdDoesNotExistAnymore.FormatWith(request.Document.DossierId.Value));
        }

        // Path.GetExtension includes the dot, so "report.pdf" gives ".pdf". A null file name
        // becomes an empty string and therefore an empty extension, which the check below treats
        // as unsupported.
        var originalExtension = System.IO.Path.GetExtension(request.Document.FileName ?? string.Empty);

        // Create document
        var document = await _documentCreator.CreateAsync(request.Document);

        // Set the state to failure for unsupported file types and log a warning
        if (string.IsNullOrEmpty(originalExtension) || originalExtension.Length > 5)
        {
            // The limit of 5 counts the dot. ".pdf" (4) and ".xlsx" (5) pass, ".backup" (7) fails,
            // and so does a name with no extension. The document is still saved, only in the
            // Failure state.
            _logger.LogWarning(
                "Document {FileName} has an invalid extension (Length: {ExtensionLength}). Document will be marked as failure but still processed. CorrelationId: {CorrelationId}",
                request.Document.FileName, originalExtension?.Length ?? 0, correlationId);

            // Runs before the save, so the document is stored already in the Failure state.
            await _stateService.TransitionToState(document, DocumentState.Failure);
            document.SystemNote = "File extension not supported";

            // The ".err" marker goes on both the document and its OriginalFile entry. If no file
            // has that type, only the document-level value changes.
            document.OriginalFileExtension = ".err";
            // set the original file extension correctly as well
            var originalFile = document.Files.FirstOrDefault(f => f.FileType == FileType.OriginalFile);
            if (originalFile != null)
            {
                originalFile.Extension = ".err";
            }
        }

        // Save document
        await _documentRepository.CreateDocumentAsync(document);
        // Logged after the save so the entry carries the id of the stored document.
        _logger.LogDataAccess(userId, "Document", document.Id.ToString(), "Create", _correlationIdProvider);
        // Add document to subset if it was requested
        if (request.Document.SubsetId is not null)
        {
            // The subset is filled through a separate command that carries only this one document
            // id. It is sent after the save, so it refers to a stored document.
            var addDocumentsToSubsetCommand = new AddDocumentsToSubsetCommand
            {
                Subset = new AddDocumentsToSubsetRequestDto
                {
                    DocumentIds = new[] { document.Id }.AsReadOnly(),
                    SubsetId = request.Document.SubsetId
                }
            };
            await _sender.Send(addDocumentsToSubsetCommand, cancellationToken);
        }

        _logger.LogInformation("[DossierId={DossierId}] New document created with id: {DocumentId}, CorrelationId: {CorrelationId}", request.Document.DossierId, document.Id, correlationId);

        // Mark the dossier as no compared
        if (userCustomClaims.VirtualTenantId != null &&
            request.Document.DossierId != null &&
            dossier.AllDocumentsCompared)
        {
            // The flag is reset only when it was set, so UpdateComparedState is called only when
            // the stored value actually changes.
            dossier.AllDocumentsCompared = false;
            await _dossierRepository.UpdateComparedState(dossier);
            _logger.LogDataAccess(userId, "Dossier", request.Document.DossierId.Value.ToString(CultureInfo.InvariantCulture), "UpdateComparedState", _correlationIdProvider);
        }

        // Publish activity
        await PublishActivity(document, request.Document);

        // The elapsed time includes the subset command, the dossier update and the activity
        // publishing.
        _logger.LogDebug("Executed Dossiers.CreateDocument in {ElapsedMs}ms, CorrelationId: {CorrelationId}", sw.ElapsedMilliseconds, correlationId);

        // DocumentId is the entity's Id, while DossierDocumentId comes from the entity's separate
        // DocumentId property. OriginalFileId is read from the first entry of Files, without
        // filtering by FileType.
        return new CreateDocumentResponseDto
        {
            DocumentId = document.Id,
            OriginalFileId = document.Files.First().Id,
            DossierDocumentId = document.DocumentId,
            DossierId = request.Document.DossierId,
        };
    }

    /// <summary>
    /// The payload is built from the request values (hash, name, subset, metadata), and the
    /// activity is built from the saved entity. The timestamp is the UTC time at publishing.
    /// </summary>
    private async Task PublishActivity(Domain.Entities.Document document, CreateDocumentRequestDto request)
    {
        var payload = new DocumentCreatedPayload(
            request.DocumentHash,
            request.FileName,
            request.SubsetId,
            request.MetadataFields);
        var documentActivity = new DocumentActivity
        {
            // Main document fields
            DossierId = document.DossierId,
            DocumentId = document.Id,
            TimeStamp = DateTime.UtcNow,
            Type = DocumentActivityType.Created
        };

        await _activityService.PublishActivity(documentActivity, payload);
    }
}
