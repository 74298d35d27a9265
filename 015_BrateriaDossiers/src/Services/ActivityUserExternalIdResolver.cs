using MediatR;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Users.Contracts.V1.User.Query;

namespace Brateria.Dossiers.Services;

/// <summary>
/// Resolves the user names recorded on activities to the users' external ids by asking the users
/// service; names that match no active user of the virtual tenant are left out.
/// </summary>
[ScopedLifetime]
internal sealed class ActivityUserExternalIdResolver(ISender sender) : IActivityUserExternalIdResolver
{
    public async Task<IReadOnlyCollection<Guid>> ResolveExternalUserIdsAsync(
        Guid virtualTenantId,
        IReadOnlyCollection<string> userNames)
    {
        // No names means no lookup.
        if (userNames.Count == 0)
        {
            return Array.Empty<Guid>();
        }

        var users = await sender.Send(new GetUserIdsByUserNamesAndVirtualTenantIdQuery
        {
            VirtualTenantId = virtualTenantId,
            UserNames = userNames
        });

        return users.Select(user => user.UserId).Distinct().ToList();
    }
}
