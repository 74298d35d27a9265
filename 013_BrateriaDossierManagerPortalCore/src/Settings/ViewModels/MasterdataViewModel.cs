/*
 * Immutable entry pairing a Guid key with a string value, plus system and active flags.
 */
namespace Brateria.DossierManager.Portal.Core.Settings.ViewModels;

public record MasterdataViewModel
{
    /// <summary>
    /// Both flags are required, so callers must set them rather than fall back to false.
    /// </summary>
    public required bool IsSystem { get; init; }
    public required bool IsActive { get; init; }
    public required Guid Key { get; init; }
    public required string Value { get; init; }
}
