/*
 * Fetches dossier metrics from a downstream API and turns each response DTO into a view model
 * through the injected creator. Both methods build a route under the shared base path and send a
 * query object through the downstream handler. They then pass each non-null result to the creator.
 * A missing single response gives null, while a missing list gives an empty list.
 */
using System.Globalization;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.DossierManager.Portal.Core.Handlers;
using Brateria.Dossiers.Contracts.V1.Metrics.Dto;
using Brateria.Dossiers.Contracts.V1.Metrics.Query;

namespace Brateria.DossierManager.Portal.Core.Dossiers.Services;

[ScopedLifetime]
public class DossierMetricService : IDossierMetricService
{

    private readonly IDownstreamApiHandler _downstreamApi;
    private readonly ICreator<GetMetricResponseDto, DossierMetricViewModel> _statisticsCreator;

    /// <summary>
    /// Prefix shared by both routes, so each endpoint only appends its own segment.
    /// </summary>
    private readonly string _basePath = $"api/dossiers/v1/metric";

    public DossierMetricService(IDownstreamApiHandler downstreamApi,
        ICreator<GetMetricResponseDto, DossierMetricViewModel> statisticsCreator)
    {
        _downstreamApi = downstreamApi;
        _statisticsCreator = statisticsCreator;
    }

    public async Task<DossierMetricViewModel?> GetCurrentStatisticsByDossierId(int dossierId)
    {
        var route = _basePath + "/getCurrentMetric";

        var query = new GetCurrentMetricQuery
        {
            DossierId = dossierId
        };

        var apiResponse = await _downstreamApi.GetAsync<GetCurrentMetricQuery, GetMetricResponseDto>(query, route);

        if (apiResponse != null)
        {
            var viewModelDto = await _statisticsCreator.CreateAsync(apiResponse);
            return viewModelDto;
        }

        return null;

    }
    public async Task<IEnumerable<DossierMetricViewModel>> GetStatisticsByDossierId(int dossierId, DateOnly startDate,
        DateOnly? endDate, bool monthly, bool weekly)
    {
        // Formatting with the invariant culture keeps this day-month-year layout and its digits
        // fixed whatever the server's culture is.
        const string format = "dd-MM-yyyy";
        var route = _basePath + "/getMetric";
        var query = new GetMetricQuery
        {
            DossierId = dossierId, StartDate = startDate.ToString(format, CultureInfo.InvariantCulture),
            EndDate = endDate?.ToString(format, CultureInfo.InvariantCulture),
            IsMonthly = monthly, IsWeekly = weekly
        };

        var apiResponses = await _downstreamApi.GetAsync<GetMetricQuery, IEnumerable<GetMetricResponseDto>>(query, route);
        
        var viewModels = new List<DossierMetricViewModel>();
        if (apiResponses != null)
        {
            // Each DTO is awaited in turn, so conversions run one at a time and keep the API's
            // order.
            foreach (var dto in apiResponses)
            {
                var viewModelDto = await _statisticsCreator.CreateAsync(dto);
                viewModels.Add(viewModelDto);
            }
        }

        return viewModels;
    }
}
