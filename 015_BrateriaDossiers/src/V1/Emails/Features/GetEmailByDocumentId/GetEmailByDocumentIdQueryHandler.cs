/*
 * Answers a query for the email of one document within a dossier: it loads the Email entity from
 * the repository by both ids and maps it to a response DTO through the injected creator.
 */
using MediatR;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Emails.Dto;
using Brateria.Dossiers.Contracts.V1.Emails.Query;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.Emails.Features.GetEmailByDocumentId;

internal sealed class GetEmailByDocumentIdQueryHandler : IRequestHandler<GetEmailByDocumentIdQuery, GetEmailResponseDto?>
{
    private readonly IEmailRepository _repo;
    private readonly ICreator<Email, GetEmailResponseDto> _creator;

    public GetEmailByDocumentIdQueryHandler(IEmailRepository repo, ICreator<Email, GetEmailResponseDto> creator)
    {
        _repo = repo;
        _creator = creator;
    }

    public async Task<GetEmailResponseDto?> Handle(GetEmailByDocumentIdQuery request, CancellationToken cancellationToken)
    {
        var result = await _repo.GetEmailByDocumentId(request.DocumentId, request.DossierId);

        // A missing email yields null rather than an exception, which the nullable response type
        // allows.
        if (result == null)
            return null;

        return await _creator.CreateAsync(result);
    }
}
