/*
 * Maps a stored Dossier entity to the response DTO returned to callers. The throughput figures
 * come from the throughput service's summary of the dossier. Assigned users are mapped one by one
 * through the injected user creator. The external export flag is derived from the three export
 * ids.
 */
#region

using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Dossiers.Contracts.V1.User.Dto;
using Brateria.Dossiers.Abstractions;

#endregion

namespace Brateria.Dossiers.V1.Dossier.Creators;

[ScopedLifetime]
internal sealed class DossierCreator : ICreator<Domain.Entities.Dossier, GetDossierResponseDto>
{
    private readonly ICreator<Domain.Entities.User, UserResponseDto> _userCreator;
    private readonly IDossierThroughputService _dossierThroughputService;
    
    public DossierCreator(ICreator<Domain.Entities.User, UserResponseDto> userCreator, IDossierThroughputService dossierThroughputService)
    {
        _userCreator = userCreator;
        _dossierThroughputService = dossierThroughputService;
    }

    public async ValueTask<GetDossierResponseDto> CreateAsync(Domain.Entities.Dossier source)
    {
        // The summary is computed once, and its five fields are copied into the DTO below.
        var throughput = _dossierThroughputService.CreateSummary(source);

        // CreatedByUser and Tenant are dereferenced with no null check, so the dossier must arrive
        // with both of them loaded.
        var entity = new GetDossierResponseDto
        {
            Id = source.Id,
            CreatedByExternalId = source.CreatedByUser.ExternalId,
            ExternalTenantId = source.Tenant.ExternalId,
            DossierName = source.Name,
            ApplicantName = source.ApplicantName,
            Deadline = source.Deadline ,
            CreatedByUserId = source.CreatedByUserId,
            CreatedAt = source.CreatedAt,
            UserStatusKey = source.UserStatusKey,
            UserStatusEndDate = source.UserStatusEndDate,
            ThroughputStartedAtUtc = throughput.StartedAtUtc,
            ThroughputStoppedAtUtc = throughput.StoppedAtUtc,
            ThroughputTotalSeconds = throughput.TotalSeconds,
            ThroughputTotalDays = throughput.TotalDays,
            ThroughputComment = throughput.Comment,
            Comment = source.Comment,
            Tags = source.Tags,
            AssignedUsers = await source.AssignedUsers.SelectAsync(_userCreator.CreateAsync),
            CaseId = source.CaseId,
            ProgressPercentage = source.ProgressPercentage,
            Deduplicate = source.Deduplicate,
            DocumentCount = source.DocumentCount
        };
        
        // ExternalExport is set only when all three export ids are present. For example, with the
        // account and project ids set but the workflow id null, this code never sets it.
        if (source is { ExportAccountId: not null, ExportWorkflowId: not null, ExportProjectId: not null })
        {
            entity.ExternalExport = true;
        }

        return entity;
    }
}
