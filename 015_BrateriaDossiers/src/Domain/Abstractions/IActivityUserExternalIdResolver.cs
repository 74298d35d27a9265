/*
 * Contract that maps user names within a virtual tenant to external user Guids.
 */
namespace Brateria.Dossiers.Domain.Abstractions;

public interface IActivityUserExternalIdResolver
{
    Task<IReadOnlyCollection<Guid>> ResolveExternalUserIdsAsync(
        Guid virtualTenantId,
        IReadOnlyCollection<string> userNames);
}
