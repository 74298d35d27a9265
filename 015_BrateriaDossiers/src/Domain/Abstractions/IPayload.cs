namespace Brateria.Dossiers.Domain.Abstractions;

/// <summary>
/// Marker for the typed payload of a document activity; the payload's ActivityAttribute gives its
/// activity type and version.
/// </summary>
public interface IPayload
{
}
