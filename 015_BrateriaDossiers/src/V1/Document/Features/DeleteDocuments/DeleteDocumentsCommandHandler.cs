/*
 * Deletes documents from a dossier together with everything tied to them. After checking the
 * request, it loads the dossier within the signed-in user's tenant and expands the requested ids
 * to include all child documents. For that expanded set it removes emails, page comments,
 * search-index entries and files, then marks the documents deleted and publishes one Deleted
 * activity per document. Last, it publishes a notification carrying the ids of the deleted files.
 * The file ids come from the file-deletion step, so that step has to run before the notification.
 */
using System.Globalization;
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Connectors.ElasticSearch.Services;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Notifications;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Dossiers.Providers;
using Brateria.Dossiers.Resources;

namespace Brateria.Dossiers.V1.Document.Features.DeleteDocuments
{
    /// <summary>
    /// MediatR handler for DeleteDocumentsCommand; the dependencies are injected and kept in the
    /// readonly fields below.
    /// </summary>
    public class DeleteDocumentsCommandHandler
        : IRequestHandler<DeleteDocumentsCommand, DeleteDocumentsResponseDto>
    {
        private readonly IDocumentRepository _documentRepository;
        private readonly IEmailRepository _emailRepository;
        private readonly IElasticService _elasticService;
        private readonly IPageCommentRepository _documentCommentRepository;
        private readonly ILogger<DeleteDocumentsCommandHandler> _logger;
        private readonly IActivityService _activityService;
        private readonly IDocumentDeletionService _documentDeletionService;
        private readonly IFileRepository _fileRepository;
        private readonly IDossierRepository _dossierRepository;
        private readonly IMediator _mediator;
        private readonly ISignedInUserProvider _signedInUserProvider;

        public DeleteDocumentsCommandHandler(IDocumentRepository documentRepository,
            IEmailRepository emailRepository,
            IPageCommentRepository documentCommentRepository,
            IElasticService elasticService,
            ILogger<DeleteDocumentsCommandHandler> logger,
            IActivityService activityService,
            IDocumentDeletionService documentDeletionService,
            IFileRepository fileRepository,
            IMediator mediator,
            IDossierRepository dossierRepository,
            ISignedInUserProvider signedInUserProvider)
        {
            _documentRepository = documentRepository;
            _emailRepository = emailRepository;
            _documentCommentRepository = documentCommentRepository;
            _elasticService = elasticService;
            _logger = logger;
            _activityService = activityService;
            _documentDeletionService = documentDeletionService;
            _fileRepository = fileRepository;
            _mediator = mediator;
            _dossierRepository = dossierRepository;
            _signedInUserProvider = signedInUserProvider;
        }

        public async Task<DeleteDocumentsResponseDto> Handle(DeleteDocumentsCommand request,
            CancellationToken cancellationToken)
        {
            // These checks throw before the signed-in user is fetched or anything is removed.
            if (request.Documents is null) throw new RequiredPropertyIsNullException(nameof(request.Documents));
            if (request.Documents.DocumentIds is null)
                throw new RequiredPropertyIsNullException(nameof(request.Documents.DocumentIds));

            if (request.Documents.DossierId is null)
                throw new RequiredPropertyIsNullException(nameof(request.Documents.DossierId));

            // The tenant comes from the signed-in user's Tenant.ExternalId, and it scopes the
            // dossier lookup.
            var user = await _signedInUserProvider.GetAsync();
            var dossier = await _dossierRepository.GetDossierByIdAsync(
                user.Tenant.ExternalId,
                request.Documents.DossierId.Value);
            // A dossier outside the user's tenant or one that no longer exists both raise
            // KeyNotFoundException, and nothing is deleted.
            if (dossier is null)
            {
                throw new KeyNotFoundException(
                    ExceptionMessages.DossierWithIdDoesNotExistAnymore.FormatWith(request.Documents.DossierId.Value));
            }

            // From here on documentIds is the expanded set including children, while
            // request.Documents.DocumentIds is only what the caller sent. The steps below use the
            // expanded set.
            var documentIds = await _documentDeletionService.GetDocumentIdsToDelete(request.Documents.DocumentIds, request.Documents.DossierId.Value);

            // Logs both the ids the caller asked for and the size of the expanded set. For
            // example, two requested ids with three children give a total of 5.
            _logger.LogInformation(
                "[DossierId={DossierId}] Deleting (removed) documents: {DocumentIdsToDelete}, found {DocumentCount} documents in total (documents including all children).",
                request.Documents.DossierId, request.Documents.DocumentIds, documentIds.Count()
            );

            // Emails are deleted for the expanded ids and scoped by dossier id.
            await _emailRepository.DeleteEmails(documentIds, request.Documents.DossierId.Value);
            // Comments are removed for the expanded set of ids too.
            await _documentCommentRepository.DeleteDocumentCommentsByDocumentIds(documentIds,
                request.Documents.DossierId.Value);
            // The search index is keyed by the dossier id as an invariant-culture string, and the
            // expanded set of ids is removed from it.
            await _elasticService.RemoveDocumentFromElastic(
                request.Documents.DossierId.Value.ToString(CultureInfo.InvariantCulture),
                documentIds);

            // Returns the ids of the deleted files, which are held until the notification at the
            // end.
            var fileIds = await _fileRepository.DeleteFilesByDocumentIdsAsync(documentIds);

            // Mark all documents as deleted
            await _documentRepository.MarkDocumentsDeleted(documentIds);

            // Publish activities for all deleted documents
            await PublishActivities(documentIds, request.Documents.DossierId.Value);

            // Published last, after the documents are marked deleted and the activities are out.
            // It is the only step here that receives the cancellation token.
            await _mediator.Publish(new DocumentFilesDeletedNotification { DeletedFileIds = fileIds }, cancellationToken);

            _logger.LogInformation("[DossierId={DossierId}] Successfully deleted documents.",
                request.Documents.DossierId);

            // The response carries no data; success is signalled by returning without an
            // exception.
            return new DeleteDocumentsResponseDto();
        }

        /// <summary>
        /// Builds one Deleted activity per id, each stamped with its own UtcNow value, and sends
        /// them all in one batch. An empty id sequence produces an empty batch.
        /// </summary>
        public async Task PublishActivities(IEnumerable<Guid> documentIds, int dossierId)
        {
            var activities = new List<DocumentActivity>();
            foreach (var documentId in documentIds)
            {
                var documentActivity = new DocumentActivity
                {
                    // Main document fields
                    DossierId = dossierId,
                    DocumentId = documentId,
                    TimeStamp = DateTime.UtcNow,
                    Type = DocumentActivityType.Deleted
                };
                activities.Add(documentActivity);
            }
            
            // A single call publishes the whole list instead of one call per document.
            await _activityService.PublishActivities(activities);
        }
    }
}
