using Brateria.Common.Crosscutting.Interfaces;

// Aliases
using SourceType = Brateria.Settings.Domain.Entities.DisplayType;
using TargetType = Brateria.Settings.Contracts.V1.Masterdata.Enums.DisplayType;

namespace Brateria.Settings.Application.V1.Masterdata.Creators;

/// <summary>
/// Maps the stored display type to the contract's colour of the same number; the status names
/// (New, Completed …) are other names for these colours.
/// </summary>
internal sealed class DisplayTypeCreator : ICreator<SourceType, TargetType>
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
