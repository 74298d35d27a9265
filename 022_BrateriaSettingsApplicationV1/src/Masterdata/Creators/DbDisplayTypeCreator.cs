/*
 * Maps each of the seven contract display types to the stored type of the same name; any other
 * value, such as an undefined number cast to the enum, throws NotSupportedException. The result is
 * already complete when returned. The ICreator scan in InstallSettingsApplication registers this
 * class, and the create and update status handlers inject it through ICreator of contract to
 * entity type.
 */
using Brateria.Common.Crosscutting.Interfaces;

// Aliases
using SourceType = Brateria.Settings.Contracts.V1.Masterdata.Enums.DisplayType;
using TargetType = Brateria.Settings.Domain.Entities.DisplayType;

namespace Brateria.Settings.Application.V1.Masterdata.Creators;

/// <summary>
/// Maps the contract's display type back to the stored one; the inverse of DisplayTypeCreator.
/// </summary>
internal sealed class DbDisplayTypeCreator : ICreator<SourceType, TargetType>
{
    public ValueTask<TargetType> CreateAsync(SourceType source)
    {
        return source switch
        {
            SourceType.Primary => ValueTask.FromResult(TargetType.Primary),
            SourceType.Secondary => ValueTask.FromResult(TargetType.Secondary),
            SourceType.Tertiary => ValueTask.FromResult(TargetType.Tertiary),
            SourceType.Success => ValueTask.FromResult(TargetType.Success),
            SourceType.Warning => ValueTask.FromResult(TargetType.Warning),
            SourceType.Error => ValueTask.FromResult(TargetType.Error),
            SourceType.Information => ValueTask.FromResult(TargetType.Information),
            _ => throw new NotSupportedException($"DisplayType {source} is unknown")
        };
    }
}
