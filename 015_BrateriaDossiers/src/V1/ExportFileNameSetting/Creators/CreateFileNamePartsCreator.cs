/*
 * Converts a contract FileNameParts flag set into the domain FileNameParts flag set, one bit at a
 * time. Each named contract value is tested against the source, and when it is set its domain
 * counterpart is OR-ed into the result, so contract Id|Prefix becomes domain Id|Prefix.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using FileNameParts = Brateria.Dossiers.Domain.Enums.FileNameParts;
using FileNamePartsDto = Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Enums.FileNameParts;

namespace Brateria.Dossiers.V1.ExportFileNameSetting.Creators;

/// <summary>
/// Creates a <see cref="FileNameParts"/> from a
/// <see cref="FileNamePartsDto"/>.
/// </summary>
[ScopedLifetime]
public class CreateFileNamePartsCreator : ICreator<FileNamePartsDto, FileNameParts>
{
    /// <inheritdoc />
    public ValueTask<FileNameParts> CreateAsync(FileNamePartsDto source)
    {
        FileNameParts result = FileNameParts.None;

        foreach (FileNamePartsDto flag in Enum.GetValues<FileNamePartsDto>())
        {
            // HasFlag with a zero value is true for every source, so None is skipped; otherwise it
            // would reach the default arm and throw.
            if (flag == FileNamePartsDto.None)
            {
                continue;
            }

            // Source bits that match no named contract value are never tested and are dropped. A
            // named value with no arm below throws only when it is set in the source.
            if (source.HasFlag(flag))
            {
                result |= flag switch
                {
                    FileNamePartsDto.Id => FileNameParts.Id,
                    FileNamePartsDto.FileName => FileNameParts.FileName,
                    FileNamePartsDto.DocNumber => FileNameParts.DocNumber,
                    FileNamePartsDto.Prefix => FileNameParts.Prefix,
                    FileNamePartsDto.Suffix => FileNameParts.Suffix,
                    _ => throw new NotImplementedException($"Flag mapping not implemented for {flag}")
                };
            }
        }

        return ValueTask.FromResult(result);
    }
}
