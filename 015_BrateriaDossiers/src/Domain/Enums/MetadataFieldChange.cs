namespace Brateria.Dossiers.Domain.Enums;

/// <summary>
/// One changed metadata field of a document: the field name with its old and new value.
/// </summary>
/// <param name="Field">The name of the metadata field.</param>
/// <param name="OldValue">The value before the change.</param>
/// <param name="NewValue">The value after the change.</param>
public record MetadataFieldChange(string Field, object? OldValue, object? NewValue);
