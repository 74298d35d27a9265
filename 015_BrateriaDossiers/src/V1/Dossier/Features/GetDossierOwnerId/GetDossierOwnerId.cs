/*
 * MediatR handler that answers a GetDossierOwnerCommand with a GetDossierOwnerResponseDto holding
 * the external id of the user that the repository returns for the request's CreatedByUserId.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Dossier.Features.GetDossierOwnerId;
internal sealed class GetDossierOwnerId : IRequestHandler<GetDossierOwnerCommand, GetDossierOwnerResponseDto>
{
    private readonly IDossierRepository _repository;
    private readonly ILogger<GetDossierOwnerId> _logger;

    public GetDossierOwnerId(IDossierRepository repository, ILogger<GetDossierOwnerId> logger)
    {
        _repository = repository;
        _logger = logger;
    }

    public async Task<GetDossierOwnerResponseDto> Handle(GetDossierOwnerCommand request, CancellationToken cancellationToken)
    {
        // The lookup key is the command's CreatedByUserId, not a dossier id, and only ExternalId
        // is copied from the returned object into the response.
        var user = await _repository.GetDossierOwnerExternalIdById(request.CreatedByUserId);
        return new GetDossierOwnerResponseDto
        {
            ExternalUserId = user.ExternalId
        };
    }
}
