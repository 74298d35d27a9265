/*
 * Turns a create-child-document request into downstream commands sent through MediatR, taking one
 * of three paths chosen by the document's Source. The child-document path creates a new document
 * record carrying a SHA-256 hash of the upload. It then sets that record's metadata, stores the
 * file under the returned original file id and, for packed documents, sets the state to New. The
 * same-origin path only updates metadata on the parent document. The active-document path records
 * email headers when a message id is present, stores the file as an active process file on the
 * parent and renames the parent. Every step is awaited before the next, so a failure stops the
 * sequence after whatever earlier commands already completed.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Providers;
using Brateria.DossierManager.Abstractions;
using Brateria.DossierManager.Contracts.V1.Document.Command;
using Brateria.DossierManager.Contracts.V1.Document.Dto;
using Brateria.DossierManager.Contracts.V1.Document.Enums;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Emails.Command;
using Brateria.Dossiers.Contracts.V1.Emails.Dto;
using Brateria.Dossiers.Contracts.V1.File.Enums;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Contracts.V1.File.Dto;
using CreateChildDocumentCommand = Brateria.DossierManager.Contracts.V1.Document.Command.CreateChildDocumentCommand;
using CreateChildDocumentResponseDto = Brateria.DossierManager.Contracts.V1.Document.Dto.CreateChildDocumentResponseDto;

namespace Brateria.DossierManager.V1.Document.CommandHandlers
{
    /// <summary>
    /// Handles the DossierManager contract's CreateChildDocumentCommand. The alias at the top keeps
    /// it apart from the Dossiers contract command of the same name, which HandleChildDocument
    /// builds and sends on.
    /// </summary>
    public class CreateChildDocumentCommandHandler :
        IRequestHandler<CreateChildDocumentCommand, CreateChildDocumentResponseDto>
    {
        /// <summary>
        /// Dispatches every downstream command on all three paths.
        /// </summary>
        private readonly ISender _sender;
        /// <summary>
        /// Used only by the active-document path, to store the uploaded file.
        /// </summary>
        private readonly IFileService _fileService;
        private readonly ILogger<CreateChildDocumentCommandHandler> _logger;

        public CreateChildDocumentCommandHandler(ISender sender, IFileService fileService, ILogger<CreateChildDocumentCommandHandler> logger)
        {
            _sender = sender;
            _fileService = fileService;
            _logger = logger;
        }

        /// <summary>
        /// Exactly one path runs, and its response is returned as is.
        /// </summary>
        public async Task<CreateChildDocumentResponseDto> Handle(CreateChildDocumentCommand request,
            CancellationToken cancellationToken)
        {
            // Checked before the switch because reading Source dereferences Document; the handlers
            // repeat the check for themselves.
            if (request.Document is null)
                throw new RequiredPropertyIsNullException(nameof(request.Document));


            // Any Source value other than the three listed is rejected with the same exception
            // type used for missing properties.
            var createDocumentResponse = request.Document.Source switch
            {
                Source.ChildDocument => await HandleChildDocument(request, cancellationToken),
                Source.SameOrigin => await HandleSameOrigin(request, cancellationToken),
                Source.ActiveDocument => await HandleActiveDocument(request, cancellationToken),
                _ => throw new RequiredPropertyIsNullException(nameof(request.Document.Source))
            };

            return createDocumentResponse;
        }

        /// <summary>
        /// Creates a new document under ParentId. FormFile and VirtualTenantId must be set;
        /// DossierId and ParentId are passed on without checks.
        /// </summary>
        private async Task<CreateChildDocumentResponseDto> HandleChildDocument(CreateChildDocumentCommand request,
            CancellationToken cancellationToken)
        {
            if (request.Document is null)
                throw new RequiredPropertyIsNullException(nameof(request.Document));

            if (request.Document.FormFile is null)
                throw new RequiredPropertyIsNullException(nameof(request.Document.FormFile));

            if (request.Document.VirtualTenantId is null)
                throw new RequiredPropertyIsNullException(nameof(request.Document.VirtualTenantId));

            // The upload's stream is read to compute the SHA-256 hash before the create command is
            // sent, so the downstream service receives the hash together with the file name.
            var createChildDocumentCommand = new Dossiers.Contracts.V1.Document.Command.CreateChildDocumentCommand
            {
                Document = new Dossiers.Contracts.V1.Document.Dto.CreateChildDocumentRequestDto
                {
                    DossierId = request.Document.DossierId,
                    VirtualTenantId = request.Document.VirtualTenantId,
                    ParentId = request.Document.ParentId,
                    FileName = request.Document.FormFile.FileName,
                    DocumentHash =
                        await HashProvider.ProvideSha256HashAsync(request.Document.FormFile.OpenReadStream(),
                            cancellationToken),
                    TransactionId = request.Document.TransactionId,
                    IsUnpacked = request.Document.IsUnpacked,
                    SystemNote = request.Document.SystemNote,
                    SubsetId = request.Document.SubsetId,
                    MetadataFields = request.Document.MetadataFields

                }
            };
            
            // The result supplies the new DocumentId, used by the metadata and state updates, and
            // the OriginalFileId under which the file is stored below.
            var documentResult = await _sender.Send(createChildDocumentCommand, cancellationToken);

            // Metadata can only be set after creation, because it needs the new DocumentId;
            // CalleeAction tags the update as part of creating a document.
            var updateDocumentMetadataCommand = new UpdateDocumentMetadataCommand
            {
                DocumentMetadata = new UpdateDocumentMetadataRequestDto()
                {
                    DossierId = request.Document.DossierId,
                    DocumentId = documentResult.DocumentId,
                    CreationDate = request.Document.CreationDate,
                    DateLastModified = request.Document.DateLastModified,
                    OriginalFileCreatedBy = request.Document.OriginalFileCreatedBy,
                    CalleeAction = Dossiers.Contracts.V1.Document.Enums.ActionType.CreateDocument
                }
            };
            await _sender.Send(updateDocumentMetadataCommand, cancellationToken);
            
            // Links the stored file to the new record: the tenant id becomes ExternalTenantId and
            // the document's OriginalFileId becomes FileExternalId.
            var createFileCommand = new CreateOrUpdateFileUnauthorizedCommand
            {
                File = new CreateOrUpdateFileUnauthorizedRequestDto
                {
                    DossierId = request.Document.DossierId,
                    FormFile = request.Document.FormFile,
                    ExternalTenantId = request.Document.VirtualTenantId,
                    FileExternalId = documentResult.OriginalFileId
                }
            };

            await _sender.Send(createFileCommand, cancellationToken);

            // Only packed documents move to New; an unpacked or null IsUnpacked leaves the
            // state as created.
            if (request.Document.IsUnpacked == false)
            {
                // The same SystemNote given at creation is attached to the state change.
                var updateDocumentStateCommand = new UpdateDocumentStateCommand
                {
                    Document = new UpdateDocumentStateRequestDto
                    {
                        DocumentId = documentResult.DocumentId,
                        State = Dossiers.Contracts.V1.Document.Enums.DocumentState.New,
                        SystemNote = request.Document.SystemNote
                    }
                };

                await _sender.Send(updateDocumentStateCommand, cancellationToken);
            }

            // Reached only after every downstream command on this path has completed without
            // throwing.
            _logger.LogInformation("[DossierId={DossierId}] Succesfully created child document with id: {DocumentId}.", request.Document.DossierId, documentResult.DocumentId);

            var response = new CreateChildDocumentResponseDto
            {
                Id = documentResult.DocumentId
            };

            return response;
        }

        /// <summary>
        /// Creates nothing. The existing parent document serves as the result, and only its
        /// metadata is updated. ParentId is the one required field, and FormFile is not used.
        /// </summary>
        private async Task<CreateChildDocumentResponseDto> HandleSameOrigin(CreateChildDocumentCommand request,
            CancellationToken cancellationToken)
        {
            if (request.Document is null)
                throw new RequiredPropertyIsNullException(nameof(request.Document));

            if (request.Document.ParentId is null)
                throw new RequiredPropertyIsNullException(nameof(request.Document.ParentId));

            var documentId = request.Document.ParentId.Value;

            var updateDocumentMetadataCommand = new UpdateDocumentMetadataCommand
            {
                DocumentMetadata = new UpdateDocumentMetadataRequestDto()
                {
                    DossierId = request.Document.DossierId,
                    DocumentId = documentId,
                    CreationDate = request.Document.CreationDate,
                    DateLastModified = request.Document.DateLastModified,
                    OriginalFileCreatedBy = request.Document.OriginalFileCreatedBy,
                    CalleeAction = Dossiers.Contracts.V1.Document.Enums.ActionType.CreateDocument
                }
            };
            await _sender.Send(updateDocumentMetadataCommand, cancellationToken);


            // The returned Id is the parent's own id, so the caller receives the existing
            // document's id.
            var response = new CreateChildDocumentResponseDto()
            {
                Id = documentId
            };

            return response;
        }

        /// <summary>
        /// Attaches the upload to the existing parent document instead of creating a new one.
        /// Document, ParentId, FormFile, DossierId and VirtualTenantId are all checked, because
        /// .Value is read from several of them below.
        /// </summary>
        private async Task<CreateChildDocumentResponseDto> HandleActiveDocument(CreateChildDocumentCommand request,
            CancellationToken cancellationToken)
        {
            if (request.Document == null)
            {
                throw new RequiredPropertyIsNullException(nameof(request.Document));
            }

            if (request.Document.ParentId == null)
            {
                throw new RequiredPropertyIsNullException(nameof(request.Document.ParentId));
            }

            if (request.Document.FormFile == null)
            {
                throw new RequiredPropertyIsNullException(nameof(request.Document.FormFile));
            }

            if (request.Document.DossierId == null)
            {
                throw new RequiredPropertyIsNullException(nameof(request.Document.DossierId));
            }

            if (request.Document.VirtualTenantId == null)
            {
                throw new RequiredPropertyIsNullException(nameof(request.Document.VirtualTenantId));
            }

            // Email bookkeeping runs only when the headers carry a MessageId. Without one, the
            // file is still stored and the document is still renamed.
            if (request.Document.EmailHeaders?.MessageId != null)
            {
                // The stripped id serves both as the document's new hash and as the email record's
                // MessageId, so the two hold the same string.
                var messageId = SanitizeMessageId(request.Document.EmailHeaders.MessageId);

                // Replaces the parent document's hash with the message id. For example,
                // "<abc@host>" is stored as "abc@host".
                await _sender.Send(new UpdateDocumentHashCommand
                {
                    Document = new UpdateDocumentHashRequestDto
                    {
                        DocumentHash = messageId,
                        DocumentId = request.Document.ParentId,
                        DossierId = request.Document.DossierId,
                        VirtualTenantId = request.Document.VirtualTenantId
                    }
                }, cancellationToken);

                // InReplyTo goes through the same bracket stripping as MessageId, while the
                // remaining header fields are copied unchanged.
                await _sender.Send(new CreateEmailCommand
                {
                    Email = new CreateEmailRequestDto
                    {
                        DocumentId = request.Document.ParentId.Value,
                        DossierId = request.Document.DossierId.Value,
                        InReplyTo = SanitizeMessageId(request.Document.EmailHeaders.InReplyTo),
                        ThreadIndex = request.Document.EmailHeaders.ThreadIndex,
                        MessageId = messageId,
                        TimeStamp = request.Document.EmailHeaders.TimeStamp,
                        From = request.Document.EmailHeaders.From,
                        Subject = request.Document.EmailHeaders.Subject,
                        To = request.Document.EmailHeaders.To,
                        CC = request.Document.EmailHeaders.CC
                    }
                }, cancellationToken);
            }

            // Stores the upload on the parent document as an ActiveProcessFile through the file
            // service. Unlike the sent commands, this call receives no cancellation token.
            await _fileService.CreateFile(request.Document.ParentId.Value, request.Document.VirtualTenantId.Value, request.Document.DossierId.Value, request.Document.FormFile, Dossiers.Contracts.V1.File.Enums.FileType.ActiveProcessFile);

            // The document's name becomes the upload's name without its extension, so "report.pdf"
            // is stored as "report".
            var updateDocumentFileNameCommand = new UpdateDocumentFileNameCommand()
            {
                Document = new UpdateDocumentFileNameRequestDto()
                {
                    DocumentId = request.Document.ParentId,
                    FileName = Path.GetFileNameWithoutExtension(request.Document.FormFile.FileName)
                }
            };
            await _sender.Send(updateDocumentFileNameCommand, cancellationToken);

            return new CreateChildDocumentResponseDto
            {
                Id = request.Document.ParentId
            };
        }

        /// <summary>
        /// Returns null or empty input unchanged. The first and last characters are tested
        /// separately, and a match removes every occurrence of that bracket, not just the outer
        /// one. For example, "&lt;a&lt;b&gt;" becomes "ab", while "a&lt;b&gt;" becomes "a&lt;b"
        /// because only the last character matched.
        /// </summary>
        private static string? SanitizeMessageId(string? messageId)
        {
            if (string.IsNullOrEmpty(messageId))
                return messageId;

            var sanitizedId = messageId;

            if (messageId[0] == '<')
            {
                sanitizedId = sanitizedId.Replace("<", "");
            }

            if (messageId[messageId.Length - 1] == '>')
            {
                sanitizedId = sanitizedId.Replace(">", "");
            }

            return sanitizedId;
        }
    }
}
