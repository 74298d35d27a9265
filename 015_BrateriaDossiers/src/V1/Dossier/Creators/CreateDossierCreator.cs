/*
 * Turns a create-dossier request into a new Dossier entity that has not yet been stored. Each
 * required request field is checked for null first. Then the signed-in user is fetched to supply
 * the tenant and the creator, and the timestamp provider supplies the creation time. The optional
 * export ids, the case id and the deduplicate flag are copied over as given.
 */
#region

using System.Security.Claims;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Providers;
using Brateria.Settings.Contracts.V1.Constants;

#endregion

namespace Brateria.Dossiers.V1.Dossier.Creators;

[ScopedLifetime]
internal sealed class CreateDossierCreator : ICreator<CreateDossierRequestDto, Domain.Entities.Dossier>
{
    private readonly ITimestampProvider _timestampProvider;
    private readonly ISignedInUserProvider _signedInUserProvider;

    public CreateDossierCreator(ITimestampProvider timestampProvider, ISignedInUserProvider signedInUserProvider)
    {
        // Both providers are required, so a null one fails here at construction instead of later
        // inside CreateAsync.
        _timestampProvider = timestampProvider ?? throw new ArgumentNullException(nameof(timestampProvider));
        _signedInUserProvider = signedInUserProvider ?? throw new ArgumentNullException(nameof(signedInUserProvider));
    }

    public async ValueTask<Domain.Entities.Dossier> CreateAsync(CreateDossierRequestDto source)
    {
        // All six required fields are checked before any await, so a bad request fails without the
        // signed-in user being looked up. Each exception carries the property name, for example
        // "DossierName".
        if (source.DossierName == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.DossierName));
        }

        if (source.ApplicantName == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.ApplicantName));
        }

        if (source.Deadline == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.Deadline));
        }

        if (source.ExternalWorkflowId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.ExternalWorkflowId));
        }

        if (source.AccountId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.AccountId));
        }

        if (source.ProjectId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.ProjectId));
        }

        // The tenant and creator id of the new dossier come from this user, not from the request.
        var signedInUser = await _signedInUserProvider.GetAsync();

        // The .Value reads on Deadline, ProjectId, ExternalWorkflowId and AccountId cannot fail,
        // because the checks above rejected null. The request's ExternalWorkflowId is stored as
        // the entity's WorkflowId. Every new dossier starts with the system "new" user status and
        // IsRemoved set to false.
        var entity = new Domain.Entities.Dossier
        {
            Id = 0,
            TenantId = signedInUser.TenantId,
            Name = source.DossierName,
            ApplicantName = source.ApplicantName,
            Deadline = source.Deadline.Value,
            CreatedByUserId = signedInUser.Id,
            CreatedAt = _timestampProvider.UtcNow,
            UserStatusKey = SystemSettingsConstants.DossierUserStatusNew,
            ProjectId = source.ProjectId.Value,
            WorkflowId = source.ExternalWorkflowId.Value,
            AccountId = source.AccountId.Value,
            IsRemoved = false,
            ExportAccountId = source.ExportAccountId,
            ExportProjectId = source.ExportProjectId,
            ExportWorkflowId = source.ExportWorkflowId,
            CaseId = source.CaseId,
            Deduplicate = source.Deduplicate 
        };

        return entity;
    }
}
