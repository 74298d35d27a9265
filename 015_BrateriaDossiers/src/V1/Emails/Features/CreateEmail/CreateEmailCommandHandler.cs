/*
 * Handles the create-email command. It rejects a missing payload, builds the Email entity through
 * the injected creator, and stores it only when its document exists and is not flagged as removed
 * by deduplication. A successful store then marks the document as having an email cluster. The
 * skipped and stored paths return the same empty response.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Emails.Command;
using Brateria.Dossiers.Contracts.V1.Emails.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.Emails.Features.CreateEmail;
public class CreateEmailCommandHandler : IRequestHandler<CreateEmailCommand, CreateEmailResponseDto>
{
    private readonly IEmailRepository _emailRepository;
    private readonly IDocumentRepository _documentRepository;
    private readonly ICreator<CreateEmailRequestDto, Email> _creator;

    public CreateEmailCommandHandler(IEmailRepository emailRepository, ICreator<CreateEmailRequestDto, Email> creator, IDocumentRepository documentRepository)
    {
        _emailRepository = emailRepository;
        _creator = creator;
        _documentRepository = documentRepository;
    }

    public async Task<CreateEmailResponseDto> Handle(CreateEmailCommand request, CancellationToken cancellationToken)
    {
        if (request.Email == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Email));
        }

        // The entity is built before the document lookup, so a failure in the creator surfaces
        // even for a request that would have been skipped.
        Email email = await _creator.CreateAsync(request.Email);

        var document = await _documentRepository.GetDocumentByIdAsync(request.Email.DocumentId);

        // A null IsRemovedWithDeduplication counts as not removed, so only an explicit true skips
        // the insert.
        if (document == null || (document.IsRemovedWithDeduplication.HasValue && document.IsRemovedWithDeduplication.Value))
        {
            return new CreateEmailResponseDto() { };
        }

        if (await _emailRepository.CreateEmailAsync(email))
        {

            // This runs only when CreateEmailAsync reports true, so a failed insert leaves the
            // document's email-cluster flag untouched.
            await _documentRepository.SetHasEmailCluster(email.DocumentId, email.DossierId);
        }

        return new CreateEmailResponseDto() { };
    }
}
