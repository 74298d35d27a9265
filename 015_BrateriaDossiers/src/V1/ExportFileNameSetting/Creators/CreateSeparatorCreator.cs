/*
 * Converts the contract's file-name separator enum into the domain entity's separator, mapping
 * Underscore and Dash one to one. Any other value throws NotImplementedException directly from
 * CreateAsync rather than inside the returned ValueTask.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Separator = Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Enums.FileNameSeparator;
using FileNameSeparator = Brateria.Dossiers.Domain.Entities.FileNameSeparator;

namespace Brateria.Dossiers.V1.ExportFileNameSetting.Creators;

[ScopedLifetime]
public class CreateSeparatorCreator : ICreator<Separator, FileNameSeparator>
{
    public ValueTask<FileNameSeparator> CreateAsync(Separator source)
    {
        return source switch
        {
            Separator.Underscore => ValueTask.FromResult(FileNameSeparator.Underscore),
            Separator.Dash => ValueTask.FromResult(FileNameSeparator.Dash),
            _ => throw new NotImplementedException(),
        };
    }
}
