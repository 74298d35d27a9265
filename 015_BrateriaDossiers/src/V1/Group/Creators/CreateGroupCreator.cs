/*
 * Turns a create-group request into a new group entity with id 0 and an empty dossier list,
 * copying the external group id. A request without that id throws RequiredPropertyIsNullException
 * before anything is built.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Group.Dto;

namespace Brateria.Dossiers.V1.Group.Creators;

[ScopedLifetime]
internal sealed class CreateGroupCreator : ICreator<CreateGroupRequestDto, Domain.Entities.Group>
{
    public ValueTask<Domain.Entities.Group> CreateAsync(CreateGroupRequestDto source)
    {
        if (!source.ExternalGroupId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(source.ExternalGroupId));
        }

        return ValueTask.FromResult(
            new Domain.Entities.Group
            {
                Id = 0,
                ExternalId = source.ExternalGroupId!.Value,
                AssignedDossiers = new List<Domain.Entities.Dossier>()
            });

    }
}
