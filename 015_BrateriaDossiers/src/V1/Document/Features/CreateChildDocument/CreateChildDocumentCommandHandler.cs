/*
 * Creates a document under an existing parent document in a dossier. The request must carry a
 * document, a parent, a dossier and a virtual tenant; the handler then loads the parent with its
 * dossier, builds the child through the injected creator and links it to the parent. The zip
 * status of child and parent decides how the child is ordered and rooted. The child is then saved
 * and a Created activity is published; when a subset id is given, the child is added to that
 * subset through a mediator command. The response carries the new document's id and the id of its
 * first file.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Constants;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Subset.Command;
using Brateria.Dossiers.Contracts.V1.Subset.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using System.Data;
using System.Diagnostics;

namespace Brateria.Dossiers.V1.Document.Features.CreateChildDocument;

public class CreateChildDocumentCommandHandler : IRequestHandler<CreateChildDocumentCommand, CreateChildDocumentResponseDto>
{
    private readonly IDocumentRepository _documentRepository;
    private readonly ICreator<CreateChildDocumentRequestDto, Domain.Entities.Document> _documentCreator;
    private readonly ILogger<CreateChildDocumentCommandHandler> _logger;
    private readonly ISender _sender;
    private readonly IActivityService _activityService;

    public CreateChildDocumentCommandHandler(
        IDocumentRepository documentRepository,
        ICreator<CreateChildDocumentRequestDto, Domain.Entities.Document> documentCreator,
        ILogger<CreateChildDocumentCommandHandler> logger,
        ISender sender,
        IActivityService activityService)
    {
        _documentRepository = documentRepository;
        _documentCreator = documentCreator;
        _logger = logger;
        _sender = sender;
        _activityService = activityService;
    }

    public async Task<CreateChildDocumentResponseDto> Handle(CreateChildDocumentCommand request, CancellationToken cancellationToken)
    {
        if (request.Document == null)
        {
            throw new RequiredPropertyIsNullException(nameof(CreateChildDocumentCommand.Document));
        }

        if (!request.Document.ParentId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(CreateChildDocumentCommand.Document.ParentId));
        }

        if (!request.Document.DossierId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(CreateChildDocumentCommand.Document.DossierId));
        }

        if (!request.Document.VirtualTenantId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(CreateChildDocumentCommand.Document.VirtualTenantId));
        }

        var sw = Stopwatch.StartNew();

        var parentDocumentIncludingDossier = await _documentRepository.GetDocumentIncludingDossier(request.Document.ParentId.Value);

        // A missing parent is reported with a DBConcurrencyException; nothing has been created or
        // saved at this point.
        if (parentDocumentIncludingDossier == null)
        {
            throw new DBConcurrencyException($"Parent document {request.Document.ParentId.Value} does not exist.");
        }

        var childDocument = await _documentCreator.CreateAsync(request.Document);

        childDocument.ParentDocumentId = parentDocumentIncludingDossier.Id;
        childDocument.ParentDocument = parentDocumentIncludingDossier;
        // The uploader comes from the parent, not from the request.
        childDocument.UploadedByUserId = parentDocumentIncludingDossier.UploadedByUserId;

        // The extension is checked after the child is built and linked but before anything is
        // saved.
        if(childDocument.OriginalFileExtension == null)
        {
            throw new RequiredPropertyIsNullException(nameof(childDocument.OriginalFileExtension));
        }

        // True only for a zip child whose parent is not a zip, or is itself zip-related. A zip
        // inside a non-zip file gives true, and so does a zip inside a zip-related zip. A zip
        // inside a top-level zip gives false, as does any non-zip child. Extensions are compared
        // in lower case.
        childDocument.IsZipRelatedToDoc =
            FileExtensionConstants.ZipFileTypes.Contains(
                childDocument.OriginalFileExtension.ToLowerInvariant())

            // Only inherit if parent isn't a zip
            && (!FileExtensionConstants.ZipFileTypes.Contains(
                parentDocumentIncludingDossier.OriginalFileExtension?.ToLowerInvariant())
                || parentDocumentIncludingDossier.IsZipRelatedToDoc);

        //The child is a zip file inside a top-level zip (the only zip child that is not related to a doc)
        if(!childDocument.IsZipRelatedToDoc && FileExtensionConstants.ZipFileTypes.Contains(childDocument.OriginalFileExtension.ToLowerInvariant()))
        {
            //Zip related docs are prepended before any other child or root documents, this means all documents
            //within the zip file show up on the first page
            childDocument.OrderIndex = -1;
        }
        //The parent is a normal file or already part of a zip, handle the order of child documents like
        //we would a normal file
        else if (parentDocumentIncludingDossier.IsZipRelatedToDoc || !FileExtensionConstants.ZipFileTypes.Contains(parentDocumentIncludingDossier.OriginalFileExtension?.ToLowerInvariant()))
        {
            // In this branch the child shares the parent's OrderIndex, and the hierarchy path
            // below places it among the parent's children.
            childDocument.OrderIndex = parentDocumentIncludingDossier.OrderIndex;

            // The next index is requested for the parent's DocumentId and DossierId. For example,
            // parent path "3.1" with next index 2 gives "3.1.2".
            var nextOrderIndex = await _documentRepository.GetNextChildOrderIndexAsync(parentDocumentIncludingDossier.DocumentId, parentDocumentIncludingDossier.DossierId);

            childDocument.HierarchyString = $"{parentDocumentIncludingDossier.HierarchyString}.{nextOrderIndex}";

            // The root is inherited, so all descendants of a normal document share one root.
            childDocument.RootDocumentId = parentDocumentIncludingDossier.RootDocumentId;
        }
        //First item in a zip file
        else if (FileExtensionConstants.ZipFileTypes.Contains(parentDocumentIncludingDossier.OriginalFileExtension?.ToLowerInvariant()) && !parentDocumentIncludingDossier.IsZipRelatedToDoc)
        {
            // A non-zip child directly inside a top-level zip becomes its own root, using the Id
            // the creator assigned. Its OrderIndex and HierarchyString stay as the creator set
            // them, as does the root of the OrderIndex -1 branch.
            childDocument.RootDocumentId = childDocument.Id;
        }

        // Saved before the activity and subset steps, so a failure in either of them leaves the
        // child stored.
        await _documentRepository.CreateDocumentAsync(childDocument);

        //Log the creation of the child document as a document activity
        var documentActivity = new DocumentActivity()
        {
            DossierId = childDocument.DossierId,
            DocumentId = childDocument.Id,
            TimeStamp = DateTime.UtcNow,
            Type = DocumentActivityType.Created,
            IpAddress = "placeholder"
        };

        await _activityService.PublishActivity(documentActivity);

        _logger.LogInformation("[DossierId={DossierId}] Child document created succesfully with id: {DocumentId}.", request.Document.DossierId, childDocument.Id);

        // Subset membership goes through the AddDocumentsToSubsetCommand handler with a
        // one-element id list. The cancellation token is passed only to this call.
        if (request.Document.SubsetId.HasValue)
        {
            var addDocumentsToSubsetRequestDto = new AddDocumentsToSubsetCommand()
            {
                Subset = new AddDocumentsToSubsetRequestDto()
                {
                    DocumentIds = [childDocument.Id],
                    SubsetId = request.Document.SubsetId,
                }
            };

            await _sender.Send(addDocumentsToSubsetRequestDto, cancellationToken);
        }

        // The elapsed time covers everything from the parent lookup through the subset step.
        _logger.LogDebug("Executed Dossiers.CreateChildDocument in {ElapsedMs}ms", sw.ElapsedMilliseconds);

        // Files.First() throws InvalidOperationException if the created document has no files.
        return new CreateChildDocumentResponseDto()
        {
            DocumentId = childDocument.Id,
            OriginalFileId = childDocument.Files.First().Id
        };
    }
}
