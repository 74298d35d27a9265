/*
 * Builds a new Subset entity from a create command and throws on the first missing required value
 * before any entity exists. The timestamp provider supplies the creation time. The user status
 * starts at the system's "new" subset status constant.
 */
namespace Brateria.Dossiers.V1.Subset.Creators;

using Common.Crosscutting.Attributes.ServiceLifetime;
using Common.Crosscutting.Exceptions;
using Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Providers;
using Domain.Entities;
using Features.CreateSubset;

[ScopedLifetime]
internal sealed class CreateSubsetCreator : ICreator<CreateSubsetCommand, Subset>
{
    private readonly ITimestampProvider _timestampProvider;
    private readonly ISignedInUserProvider _signedInUserProvider;

    public CreateSubsetCreator(ITimestampProvider timestampProvider, ISignedInUserProvider signedInUserProvider)
    {
        _timestampProvider = timestampProvider ?? throw new ArgumentNullException(nameof(timestampProvider));
        _signedInUserProvider = signedInUserProvider ?? throw new ArgumentNullException(nameof(signedInUserProvider));
    }

    /// <summary>
    /// The checks run in the order SubsetName, DossierId, TenantId, UserId, so a command missing
    /// several values reports only the first one.
    /// </summary>
    public ValueTask<Subset> CreateAsync(CreateSubsetCommand source)
    {
        if (source.SubsetName == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.SubsetName));
        }

        if (source.DossierId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.DossierId));
        }

        if (source.TenantId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.TenantId));
        }

        if (source.UserId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.UserId));
        }

        // Id is not set here; the entity gets tenant, dossier, name, creating user and UTC
        // creation time.
        var subset = new Subset()
        {
            TenantId = source.TenantId.Value,
            DossierId = source.DossierId.Value,
            Name = source.SubsetName,
            CreatedByUserId = source.UserId.Value,
            CreatedAt = _timestampProvider.UtcNow,
            UserStatusKey = Settings.Contracts.V1.Constants.SystemSettingsConstants.SubsetUserStatusNew
        };

        // Nothing is awaited, so the finished entity is wrapped in a ValueTask without allocating
        // a Task.
        return ValueTask.FromResult(subset);
    }
}
