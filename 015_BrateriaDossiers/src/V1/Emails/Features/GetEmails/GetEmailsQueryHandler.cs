/*
 * Returns a dossier's emails as response DTOs once the caller's virtual tenant has been checked
 * against that dossier. The request flags choose one repository query: a document id selects a
 * child chain, optionally from its root and trimmed to unanswered emails. Otherwise it loads the
 * latest emails, the emails with a relation, or all of them. Results are then mapped and filtered
 * for duplicates.
 */
using MediatR;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Models;
using Brateria.Core.Providers;
using Brateria.Dossiers.Contracts.V1.Document.Enums;
using Brateria.Dossiers.Contracts.V1.Emails.Dto;
using Brateria.Dossiers.Contracts.V1.Emails.Query;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.Emails.Features.GetEmails;

public class GetEmailsQueryHandler : IRequestHandler<GetEmailsQuery, IEnumerable<GetEmailResponseDto>>
{
    private readonly IEmailRepository _repository;

    private readonly ICreator<Email, GetEmailResponseDto> _creator;

    private readonly IDossierRepository _dossierRepository;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;

    public GetEmailsQueryHandler(
        IEmailRepository repository,
        ICreator<Email, GetEmailResponseDto> creator,
        IDossierRepository dossierRepository,
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider)
    {
        _repository = repository;
        _creator = creator;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
        _dossierRepository = dossierRepository;
    }

    public async Task<IEnumerable<GetEmailResponseDto>> Handle(GetEmailsQuery request, CancellationToken cancellationToken)
    {
        var userClaims = _authenticatedCustomClaimsProvider.GetUserClaims();
        if (userClaims?.VirtualTenantId == null)
        {
            throw new UnauthorizedAccessException(nameof(UserCustomClaims));
        }
        // Any null result here is reported as unauthorized access rather than as not found.
        var dossier = await _dossierRepository.GetDossierByIdAsync(userClaims.VirtualTenantId!.Value, request.DossierId);
        if (dossier == null)
        {
            throw new UnauthorizedAccessException(nameof(request.DossierId));
        }

        List<Email> emails;
        if (request.DocumentId != null)
        {
            var firstDocumentId = request.IncludingPredecessors
                ? await _repository.GetRootEmail(request.DocumentId.Value, request.DossierId)
                : request.DocumentId.Value;
            // If GetRootEmail returns null, the requested document id is used instead, so the
            // chain then starts at that email.
            var id = firstDocumentId ?? request.DocumentId.Value;
            var emailsResult = await _repository.GetChildEmails(id, request.DossierId);
            // With OnlyGetEndPoints, only emails whose HasResponse is false are kept; for example,
            // of three emails where only the last has no response, one is returned.
            emails = request.OnlyGetEndPoints ? [.. emailsResult.Where(x => !x.HasResponse)] : emailsResult;
        }
        else if (request.OnlyGetEndPoints)
        {
            emails = await _repository.GetLastEmails(request.DossierId);
        }
        else if (request.OnlyWithRelation)
        {
            emails = await _repository.GetEmailsWithRelation(request.DossierId);
        }
        else
        {
            emails = await _repository.GetEmails(request.DossierId);
        }

        var emailResponses = await emails.SelectAsync(x => _creator.CreateAsync(x));

        // Filtering happens after mapping, on DTO fields: entries with IsRemovedWithDeduplication
        // true or state DuplicateRetained are dropped, while a null flag is kept.
        return emailResponses.Where(e => e.IsRemovedWithDeduplication != true && e.State != DocumentState.DuplicateRetained);
    }
}
