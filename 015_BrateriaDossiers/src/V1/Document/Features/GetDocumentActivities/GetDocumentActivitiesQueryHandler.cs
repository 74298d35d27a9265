/*
 * Answers the document activity query by turning the optional text time bounds into dates and
 * fetching the matching activities for the dossier and document from the activity service. Each
 * activity is mapped to a response object, with its type converted to the contract enum, and the
 * mapped list is wrapped in the response.
 */
using System.Globalization;
using MediatR;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Query;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.V1.Document.Features.GetDocumentActivities;

public class GetDocumentActivitiesQueryHandler(
    IActivityService activityService,
    ICreator<DocumentActivityType, Contracts.V1.Document.Enums.DocumentActivityType> documentActivityTypeCreator)
    : IRequestHandler<GetDocumentActivitiesQuery, GetDocumentActivitiesResponseDto>
{
    private readonly IActivityService _activityService = activityService;
    private readonly ICreator<DocumentActivityType, Contracts.V1.Document.Enums.DocumentActivityType> _documentActivityTypeCreator = documentActivityTypeCreator;

    public async Task<GetDocumentActivitiesResponseDto> Handle(GetDocumentActivitiesQuery request, CancellationToken cancellationToken)
    {
        // Both bounds start null and stay null when their text is empty or missing, so an absent
        // bound reaches the service as null.
        DateTime? fromTimestamp = null;
        DateTime? untilTimestamp = null;

        // Each bound is parsed first as "dd/MM/yyyy HH:mm:ss", for example "31/12/2023 23:59:00",
        // then as a round-trip or current-culture date. Text that matches neither leaves the bound
        // null, which drops that filter without an error.
        if (!string.IsNullOrEmpty(request.FromTimestamp))
        {
            // The exact parse with DateTimeStyles.None gives an unspecified-kind date, while the
            // RoundtripKind fallback keeps a UTC or local marker from the text, such as a trailing
            // Z.
            if (DateTime.TryParseExact(request.FromTimestamp, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime fromDateEuro))
            {
                fromTimestamp = fromDateEuro;
            }
            else if (DateTime.TryParse(request.FromTimestamp, null, DateTimeStyles.RoundtripKind, out DateTime fromDate))
            {
                fromTimestamp = fromDate;
            }
        }

        if (!string.IsNullOrEmpty(request.UntilTimestamp))
        {
            // The upper bound uses the same two-step parse, and the two bounds are parsed
            // independently, so one may be set while the other stays null.
            if (DateTime.TryParseExact(request.UntilTimestamp, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime untilDateEuro))
            {
                untilTimestamp = untilDateEuro;
            }
            else if (DateTime.TryParse(request.UntilTimestamp, null, DateTimeStyles.RoundtripKind, out DateTime untilDate))
            {
                untilTimestamp = untilDate;
            }
        }

        // Only the text "asc", in any letter case, gives ascending order, while null, empty or
        // "desc" all give false.
        bool ascending = string.Equals(request.SortOrder, "asc", StringComparison.OrdinalIgnoreCase);
        // The type conversions start for every activity and are awaited together with
        // Task.WhenAll, whose result array keeps the order in which the service returned the
        // activities.
        GetDocumentActivityDto[] activities = await Task.WhenAll(
            (await _activityService.GetActivitiesAsync(
                request.DossierId,
                fromTimestamp,
                untilTimestamp,
                request.DocumentId,
                ascending)).Select(async activity => new GetDocumentActivityDto
                {
                    Id = activity.Id,
                    DossierId = activity.DossierId,
                    DocumentId = activity.DocumentId,
                    Type = await _documentActivityTypeCreator.CreateAsync(activity.Type),
                    TimeStamp = activity.TimeStamp,
                    UserName = activity.UserName,
                    IpAddress = activity.IpAddress
                }));

        return new GetDocumentActivitiesResponseDto
        {
            Activities = [.. activities]
        };
    }
}
