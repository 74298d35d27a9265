/*
 * Maps a Dossier to its process settings response by copying only its project, workflow and
 * account ids. Nothing is awaited, so the result is wrapped in an already completed ValueTask.
 */
#region

using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;

#endregion

namespace Brateria.Dossiers.V1.Dossier.Creators;

[ScopedLifetime]
internal sealed class DossierProcessSettingsCreator : ICreator<Domain.Entities.Dossier, GetDossierProcessSettingsResponseDto>
{
    public ValueTask<GetDossierProcessSettingsResponseDto> CreateAsync(Domain.Entities.Dossier source)
    {
        var entity = new GetDossierProcessSettingsResponseDto
        {
            ProjectId = source.ProjectId,
            WorkflowId = source.WorkflowId,
            AccountId = source.AccountId
        };

        return new ValueTask<GetDossierProcessSettingsResponseDto>(entity);
    }
}
