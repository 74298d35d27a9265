/*
 * Turns a domain FileNameSeparator into the character used as the separator: Underscore gives '_'
 * and Dash gives '-'.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using DomaiSeparators = Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.ExportFileNameSetting.Creators;

/// <summary>
/// Transform the separtor enum.
/// </summary>
[ScopedLifetime]
public class SeparatorCreator : ICreator<DomaiSeparators.FileNameSeparator, char>
{
    /// <inheritdoc />
    public ValueTask<char> CreateAsync(DomaiSeparators.FileNameSeparator source)
    {
        // Any other value, including an undefined number cast to the enum, throws instead of
        // falling back to a default character.
        char result = source switch
        {
            DomaiSeparators.FileNameSeparator.Underscore => '_',
            DomaiSeparators.FileNameSeparator.Dash => '-',
            _ => throw new NotImplementedException()
        };

        return ValueTask.FromResult(result);
    }
}
