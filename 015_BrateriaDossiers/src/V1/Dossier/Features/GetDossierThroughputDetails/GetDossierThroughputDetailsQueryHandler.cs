/*
 * MediatR handler that returns one page of dossiers with throughput timing for the current user:
 * how long each dossier and each of its status periods took, in whole seconds. Handle reads the
 * caller's claims and picks the scope. Admins pass no owner and no groups; other users pass their
 * own id and the ids of their groups, resolved through further MediatR queries. It then asks the
 * repository for a filtered page plus a total count. MapDossier orders each dossier's status
 * history by start time and derives start, end, current status, latest comment and durations from
 * it through the static helpers below.
 */
using MediatR;
using Brateria.Core.Providers;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.Dossier.Query;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Models;
using Brateria.Settings.Contracts.V1.Constants;
using Brateria.Users.Contracts.V1.Group.Query;

namespace Brateria.Dossiers.V1.Dossier.Features.GetDossierThroughputDetails;

internal sealed class GetDossierThroughputDetailsQueryHandler : IRequestHandler<GetDossierThroughputDetailsQuery, GetDossierThroughputDetailsResult>
{
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
    private readonly IDossierRepository _dossierRepository;
    private readonly ISender _sender;

    public GetDossierThroughputDetailsQueryHandler(
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider,
        IDossierRepository dossierRepository,
        ISender sender)
    {
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
        _dossierRepository = dossierRepository;
        _sender = sender;
    }

    public async Task<GetDossierThroughputDetailsResult> Handle(
        GetDossierThroughputDetailsQuery request,
        CancellationToken cancellationToken)
    {
        var userClaims = _authenticatedCustomClaimsProvider.GetUserClaims();

        // Both claims are needed for the repository call, so without them an empty default result
        // is returned and no query runs.
        if (userClaims.VirtualTenantId == null || userClaims.UserExternalId == null)
        {
            return new GetDossierThroughputDetailsResult();
        }

        // A null, zero or negative page size falls back to 10; the page number is passed through
        // unchanged.
        var pageSize = request.PageSize ?? 10;
        if (pageSize <= 0)
        {
            pageSize = 10;
        }

        // Any one of the three admin flags is enough: admins send a null user id and an empty
        // group list, and group names are never resolved for them.
        var isAdmin = userClaims.IsGlobalAdmin || userClaims.IsIdpTenantAdmin || userClaims.IsTenantAdministrator;

        IReadOnlyCollection<Guid> dossierGroupExternalIds;
        if (isAdmin)
        {
            dossierGroupExternalIds = [];
        }
        else
        {
            dossierGroupExternalIds = await GetDossierGroupExternalIdsAsync(userClaims.Groups, userClaims.VirtualTenantId.Value, cancellationToken);
        }

        var dossierResults = await _dossierRepository.GetAllDossiersAsync(
            userClaims.VirtualTenantId.Value,
            isAdmin ? null : userClaims.UserExternalId.Value,
            dossierGroupExternalIds,
            request.SearchTerm,
            request.StatusIds,
            request.SelectedDeadlines,
            request.StartDate,
            request.EndDate,
            request.IncludeRemovedDossiers,
            pageSize,
            request.PageNumber,
            cancellationToken);

        var dossiers = dossierResults.items
            .Select(MapDossier)
            .ToList();

        var total = dossierResults.totalCount;
        // For integer counts this is the page count minus one: total 25 with size 10 gives 24 / 10
        // = 2, total 10 gives 0, and total 0 gives -1 / 10 = 0, which Math.Max holds at 0.
        var pageAmount = Math.Max((total - 1) / pageSize, 0);

        return new GetDossierThroughputDetailsResult
        {
            Dossiers = dossiers,
            Total = total,
            PageAmount = pageAmount
        };
    }

    /// <summary>
    /// Resolves each group name from the claims to a group id with one sequential query per name;
    /// names whose query returns null are skipped, so the result can be shorter than the input.
    /// </summary>
    private async Task<IReadOnlyCollection<Guid>> GetDossierGroupExternalIdsAsync(
        IReadOnlyCollection<string> groupNames,
        Guid virtualTenantId,
        CancellationToken cancellationToken)
    {
        var groupExternalIds = new List<Guid>();

        foreach (var groupName in groupNames)
        {
            var group = await _sender.Send(new GetGroupByNameAndVirtualTenantIdQuery
            {
                ExternalId = groupName,
                VirtualTenantId = virtualTenantId
            }, cancellationToken);

            if (group != null)
            {
                groupExternalIds.Add(group.GroupId);
            }
        }

        return groupExternalIds;
    }

    private static GetDossierThroughputDetailsResponseDto MapDossier(DossierThroughputDetails dossier)
    {
        // Every later step relies on this ascending order by Start: first row is the earliest,
        // last row is the current status.
        var statusRows = dossier.StatusRows
            .OrderBy(row => row.Start)
            .ToList();

        // With no status rows the dossier's creation time, normalized to UTC, stands in as the
        // start.
        var startedAtUtc = statusRows.FirstOrDefault()?.Start ?? NormalizeUtc(dossier.CreatedAtUtc);
        // The current status is the latest row's Status, or an empty string when there is no
        // history.
        var currentStatus = statusRows.LastOrDefault()?.Status ?? string.Empty;
        // Picks the comment of the most recently started row whose comment is not blank, or null
        // when none has one.
        var comment = statusRows
            .Where(row => !string.IsNullOrWhiteSpace(row.Comment))
            .OrderByDescending(row => row.Start)
            .Select(row => row.Comment)
            .FirstOrDefault();

        var mappedStatusRows = statusRows
            .Select(MapStatusRow)
            .ToList();

        var endedAtUtc = GetEndedAtUtc(dossier, statusRows);
        // Total throughput stays null when either end is unknown or when the end lies before the
        // start.
        var totalThroughputSeconds = startedAtUtc.HasValue && endedAtUtc.HasValue
            ? GetDurationSeconds(startedAtUtc.Value, endedAtUtc.Value)
            : null;

        return new GetDossierThroughputDetailsResponseDto
        {
            DossierNumber = dossier.DossierNumber,
            DossierName = dossier.DossierName,
            CreatedAtUtc = NormalizeUtc(dossier.CreatedAtUtc),
            StartedAtUtc = startedAtUtc,
            EndedAtUtc = endedAtUtc,
            Deadline = dossier.Deadline,
            CurrentStatus = currentStatus,
            TotalThroughputSeconds = totalThroughputSeconds,
            Comment = comment,
            StatusRows = mappedStatusRows
        };
    }

    private static GetDossierThroughputStatusHistoryResponseDto MapStatusRow(DossierThroughputStatusHistoryRow row)
    {
        return new GetDossierThroughputStatusHistoryResponseDto
        {
            StatusHistoryId = row.StatusHistoryId,
            Status = row.Status,
            Start = row.Start,
            End = row.End,
            DurationSeconds = GetDurationSeconds(row),
            Comment = row.Comment
        };
    }

    /// <summary>
    /// An end time comes first from a last status of "Verwijderd" or the completed status key,
    /// taking that row's start. Otherwise it comes from the planned removal date of a removed
    /// dossier, at midnight UTC. Otherwise it is null.
    /// </summary>
    private static DateTime? GetEndedAtUtc(
        DossierThroughputDetails dossier,
        IList<DossierThroughputStatusHistoryRow> orderedStatusRows)
    {
        var lastStatusRow = orderedStatusRows.LastOrDefault();
        if (lastStatusRow != null &&
            (lastStatusRow.Status == "Verwijderd" || lastStatusRow.StatusKey == SystemSettingsConstants.DossierUserStatusCompleted))
        {
            return lastStatusRow.Start;
        }

        // A removed dossier with no planned removal date, or any dossier that is not removed,
        // counts as still running.
        if (!dossier.IsRemoved || !dossier.PlannedRemovalDate.HasValue)
        {
            return null;
        }

        return dossier.PlannedRemovalDate.Value.ToDateTime(TimeOnly.MinValue, DateTimeKind.Utc);
    }

    private static long? GetDurationSeconds(DossierThroughputStatusHistoryRow row)
    {
        if (!row.End.HasValue)
        {
            return null;
        }

        // A row that is still open or whose end precedes its start gets no duration rather than a
        // negative one.
        if (row.End.Value < row.Start)
        {
            return null;
        }

        var duration = row.End.Value - row.Start;
        // Rounds to the nearest second with halves going up: 90.5 s becomes 91 and 90.4 s becomes
        // 90.
        return Convert.ToInt64(Math.Round(duration.TotalSeconds, MidpointRounding.AwayFromZero));
    }

    private static long? GetDurationSeconds(DateTime start, DateTime end)
    {
        if (end < start)
        {
            return null;
        }

        var duration = end - start;
        return Convert.ToInt64(Math.Round(duration.TotalSeconds, MidpointRounding.AwayFromZero));
    }

    private static DateTime? NormalizeUtc(DateTime? dateTime)
    {
        return dateTime.HasValue
            ? NormalizeUtc(dateTime.Value)
            : null;
    }

    /// <summary>
    /// Utc values pass unchanged and Local values are converted, while Unspecified values keep
    /// their clock time and are only relabeled as UTC.
    /// </summary>
    private static DateTime NormalizeUtc(DateTime dateTime)
    {
        return dateTime.Kind switch
        {
            DateTimeKind.Utc => dateTime,
            DateTimeKind.Local => dateTime.ToUniversalTime(),
            _ => DateTime.SpecifyKind(dateTime, DateTimeKind.Utc)
        };
    }
}
