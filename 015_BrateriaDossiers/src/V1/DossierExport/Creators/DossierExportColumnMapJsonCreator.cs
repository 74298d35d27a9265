/*
 * Converts a column map between its JSON text form and a dictionary of column definitions, in both
 * directions, using web serializer defaults. Web defaults mean camelCase property names on output
 * and case-insensitive property matching on input.
 */
using System.Text.Json;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.DossierExport.Dto;

namespace Brateria.Dossiers.V1.DossierExport.Creators;

[ScopedLifetime]
public class DossierExportColumnMapJsonCreator : ICreator<string, Dictionary<string, DossierExportColumnDefinitionDto>>,
    ICreator<Dictionary<string, DossierExportColumnDefinitionDto>, string>
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public ValueTask<Dictionary<string, DossierExportColumnDefinitionDto>> CreateAsync(string source)
    {
        // Null, empty or whitespace text gives a null map instead of a JSON parse error.
        if (string.IsNullOrWhiteSpace(source)) return ValueTask.FromResult((Dictionary<string, DossierExportColumnDefinitionDto>)null);
        return ValueTask.FromResult(JsonSerializer.Deserialize<Dictionary<string, DossierExportColumnDefinitionDto>>(source, JsonOptions));
    }

    public ValueTask<string> CreateAsync(Dictionary<string, DossierExportColumnDefinitionDto> source)
    {
        // An empty map is stored as null, not as "{}", so reading it back gives null rather than
        // an empty dictionary.
        if (source is null or { Count: 0 })
        {
            return ValueTask.FromResult((string)null);
        }

        return ValueTask.FromResult(JsonSerializer.Serialize(source, JsonOptions));
    }
}
