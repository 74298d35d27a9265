/*
 * Reads the caller's claims and requires a virtual tenant id. It then runs the dossier lookup for
 * that tenant and returns today's counts for the dossier from the metric repository.
 */
using MediatR;
using Brateria.Core.Models;
using Brateria.Core.Providers;
using Brateria.Dossiers.Contracts.V1.Metrics.Dto;
using Brateria.Dossiers.Contracts.V1.Metrics.Query;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Metric.Features.GetCurrentMetric;

/// <summary>
/// Returns today's counts of one dossier, after the same tenant-scoped dossier lookup as the
/// metrics range query.
/// </summary>
public class GetCurrentMetricQueryHandler : IRequestHandler<GetCurrentMetricQuery, GetMetricResponseDto>
{
    private readonly IDossierMetricRepository _repository;
    private readonly IDossierRepository _dossierRepository;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;

    public GetCurrentMetricQueryHandler(IDossierMetricRepository repository, IDossierRepository dossierRepository,
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider)
    {
        _repository = repository;
        _dossierRepository = dossierRepository;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
    }

    public async Task<GetMetricResponseDto> Handle(GetCurrentMetricQuery request, CancellationToken cancellationToken)
    {
        var claims = _authenticatedCustomClaimsProvider.GetUserClaims();

        // Missing claims and claims without a virtual tenant id are treated the same way. Both
        // stop the request before any repository is called.
        if (claims is null || claims.VirtualTenantId == null)
        {
            // The exception's message is only the name of the claims type.
            throw new UnauthorizedAccessException(nameof(UserCustomClaims));
        }

        // The returned dossier is not used. The call runs before the metrics read so that whatever
        // the lookup does for a dossier outside the caller's tenant happens before any metric is
        // read.
        await _dossierRepository.GetDossierByIdAsync(claims.VirtualTenantId.Value, request.DossierId);

        // The dossier id from the request is passed on unchanged.
        return await _repository.GetCurrentMetricByDossierId(request.DossierId);
    }
}
