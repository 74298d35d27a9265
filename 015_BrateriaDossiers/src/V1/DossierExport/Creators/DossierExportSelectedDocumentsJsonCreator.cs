/*
 * Converts a list of selected document ids between JSON text and a read-only collection of GUIDs,
 * in both directions, using web serializer defaults.
 */
using System.Text.Json;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;

namespace Brateria.Dossiers.V1.DossierExport.Creators;

[ScopedLifetime]
public class DossierExportSelectedDocumentsJsonCreator : ICreator<string, System.Collections.Generic.IReadOnlyCollection<Guid>>, ICreator<IEnumerable<Guid>, string>
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public ValueTask<System.Collections.Generic.IReadOnlyCollection<Guid>> CreateAsync(string source)
    {
        // Blank text gives null; the text "[]" would give an empty list.
        if (string.IsNullOrWhiteSpace(source)) return ValueTask.FromResult<System.Collections.Generic.IReadOnlyCollection<Guid>>(null);
        return ValueTask.FromResult<System.Collections.Generic.IReadOnlyCollection<Guid>>(JsonSerializer.Deserialize<List<Guid>>(source, JsonOptions));
    }

    public ValueTask<string> CreateAsync(IEnumerable<Guid> source)
    {
        // The sequence is copied into a list once, so the Count check and the serialization do not
        // enumerate the source twice. Null or empty input both give null, so an empty selection
        // and no selection read back alike.
        List<Guid> selectedDocuments = source is null ? null : [.. source];
        if (selectedDocuments is null or { Count: 0 })
        {
            return ValueTask.FromResult((string)null);
        }

        return ValueTask.FromResult(JsonSerializer.Serialize(selectedDocuments, JsonOptions));
    }
}
