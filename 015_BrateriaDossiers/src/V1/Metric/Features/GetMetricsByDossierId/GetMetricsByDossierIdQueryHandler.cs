/*
 * Answers a MediatR metric query for one dossier. It resolves the end date, checks the caller's
 * tenant claims and looks up the dossier. It then fetches the metrics for the date range and maps
 * each one to a response DTO through the injected creator. A missing end date falls back to today,
 * while a bad start date raises an error only after the claim check and dossier lookup.
 */
using MediatR;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Models;
using Brateria.Core.Providers;
using Brateria.Dossiers.Contracts.V1.Metrics.Dto;
using Brateria.Dossiers.Contracts.V1.Metrics.Query;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.Metric.Features.GetMetricsByDossierId;

public class GetMetricsByDossierIdQueryHandler : IRequestHandler<GetMetricQuery, IEnumerable<GetMetricResponseDto>>
{
    private readonly IDossierMetricRepository _repository;
    private readonly IDossierRepository _dossierRepository;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
    private readonly ICreator<MetricDossier, GetMetricResponseDto> _creator;

    public GetMetricsByDossierIdQueryHandler(IDossierMetricRepository repository,  IDossierRepository dossierRepository,
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider, ICreator<MetricDossier, GetMetricResponseDto> creator)
    {
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
        _dossierRepository = dossierRepository;
        _repository = repository;
        _creator = creator;
    }
 
    public async Task<IEnumerable<GetMetricResponseDto>> Handle(GetMetricQuery request, CancellationToken cancellationToken)
    {
        DateOnly endDate;
        // A null end date, or one not written as day-month-year with dashes (for example
        // "31-12-2024"), becomes the local current date.
        if (request.EndDate is null || !DateOnly.TryParseExact(request.EndDate, "dd-MM-yyyy", out endDate))    
        {
            endDate = DateOnly.FromDateTime(DateTime.Now);
        }
        
        var claims = _authenticatedCustomClaimsProvider.GetUserClaims();
        
        if (claims is null || claims.VirtualTenantId == null)
        {
            throw new UnauthorizedAccessException(nameof(UserCustomClaims));
        }

        // The result is discarded; the lookup runs with the caller's tenant id before any metrics
        // are read.
        await  _dossierRepository.GetDossierByIdAsync(claims.VirtualTenantId.Value, request.DossierId);

        // A null or malformed start date fails to parse and reaches the FormatException below
        // rather than getting a default.
        if (DateOnly.TryParseExact(request.StartDate, "dd-MM-yyyy", out var startDate))
        {
            // The monthly and weekly flags pass to the repository unchanged, and each
            // MetricDossier returned is converted asynchronously by the creator.
            return await(await _repository.GetMetricsByDossierIdRange(request.DossierId, startDate, endDate, request.IsMonthly, request.IsWeekly)).SelectAsync( x =>
            {
               return _creator.CreateAsync(x); 
            });
        } 
        throw new FormatException("Date in wrong format");
        
    }

}
