/*
 * Converts a domain FileNameParts flag set back into the contract FileNameParts flag set. It walks
 * every named domain value and tests it with HasFlag, then ORs the matching contract flag into the
 * result, so domain Id|DocNumber|Suffix becomes contract Id|DocNumber|Suffix and None alone stays
 * None.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using FileNameParts = Brateria.Dossiers.Domain.Enums.FileNameParts;
using FileNamePartsDto = Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Enums.FileNameParts;

namespace Brateria.Dossiers.V1.ExportFileNameSetting.Creators;

/// <summary>
/// Creates a <see cref="FileNamePartsDto"/> from a
/// <see cref="FileNameParts"/>.
/// </summary>
[ScopedLifetime]
public class FileNamePartsCreator : ICreator<FileNameParts, FileNamePartsDto>
{
    /// <inheritdoc />
    public ValueTask<FileNamePartsDto> CreateAsync(FileNameParts source)
    {
        FileNamePartsDto result = FileNamePartsDto.None;

        foreach (FileNameParts flag in Enum.GetValues<FileNameParts>())
        {
            // None is zero, and HasFlag(0) is true for any source, so skipping it keeps it out of
            // the switch, which has no arm for it.
            if (flag == FileNameParts.None)
            {
                continue;
            }

            if (source.HasFlag(flag))
            {
                // A set domain value without an arm here fails the whole conversion with
                // NotImplementedException rather than leaving that bit out.
                result |= flag switch
                {
                    FileNameParts.Id => FileNamePartsDto.Id,
                    FileNameParts.FileName => FileNamePartsDto.FileName,
                    FileNameParts.DocNumber => FileNamePartsDto.DocNumber,
                    FileNameParts.Prefix => FileNamePartsDto.Prefix,
                    FileNameParts.Suffix => FileNamePartsDto.Suffix,
                    _ => throw new NotImplementedException($"Flag mapping not implemented for {flag}")
                };
            }
        }

        return ValueTask.FromResult(result);
    }
}
