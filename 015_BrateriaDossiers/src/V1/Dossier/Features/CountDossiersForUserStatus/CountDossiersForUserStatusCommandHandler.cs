/*
 * Counts the dossiers whose user status matches the status in the request and returns that number
 * through MediatR. A request with no status is rejected with RequiredPropertyIsNullException
 * before the repository is called. The injected creator and logger play no part in producing the
 * count.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.V1.Dossier.Features.CreateDossier;
namespace Brateria.Dossiers.V1.Dossier.Features.CountDossiersForUserStatus;

internal sealed class CountDossiersForUserStatusCommandHandler
    : IRequestHandler<CountDossiersForUserStatusCommand, int>
{
    private readonly IDossierRepository _dossierRepository;
    private readonly ICreator<CreateDossierRequestDto, Domain.Entities.Dossier> _dossierCreator;
    private readonly ILogger<CreateDossierCommandHandler> _logger;

    public CountDossiersForUserStatusCommandHandler(
        IDossierRepository dossierRepository,
        ICreator<CreateDossierRequestDto, Domain.Entities.Dossier> dossierCreator,
        ILogger<CreateDossierCommandHandler> logger
    )
    {
        _dossierRepository = dossierRepository;
        _dossierCreator = dossierCreator;
        _logger = logger;
    }

    public async Task<int> Handle(CountDossiersForUserStatusCommand request, CancellationToken cancellationToken)
    {
        if (request.UserStatus == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.UserStatus));
        }

        // Only the UserStatusKey of the status reaches the repository, which performs the count
        // itself.
        return await _dossierRepository.CountNumberOfDossiersForUserStatus(request.UserStatus.UserStatusKey);
    }
}
