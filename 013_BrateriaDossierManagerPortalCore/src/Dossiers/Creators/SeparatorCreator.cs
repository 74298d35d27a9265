/*
 * Turns a single separator character into the FileNameSeparator enum used for export file names.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Enums;

namespace Brateria.DossierManager.Portal.Core.Dossiers.Creators;

[ScopedLifetime]
internal sealed class SeparatorCreator : ICreator<char, FileNameSeparator>
{
    /// <inheritdoc />
    public ValueTask<FileNameSeparator> CreateAsync(char source)
    {
        // Only '-' and '_' are accepted. Any other character, for example '.', throws
        // ArgumentException naming it.
        return source switch
        {
            '-' => new(FileNameSeparator.Dash),
            '_' => new(FileNameSeparator.Underscore),
            _ => throw new ArgumentException($"Invalid char: {source}")
        };
    }
}
