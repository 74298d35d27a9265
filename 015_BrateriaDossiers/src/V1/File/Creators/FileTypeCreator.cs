/*
 * Maps FileType between the domain enum and the contract enum in both directions from one class.
 * The class implements both creator interfaces, so either direction can be injected. Each
 * direction pairs the same five members one to one, so a value converted one way and back comes
 * out unchanged.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Dto = Brateria.Dossiers.Contracts.V1.File.Enums;

namespace Brateria.Dossiers.V1.File.Creators;

using Domain = Brateria.Dossiers.Domain.Enums;

/// <summary>
/// Creates a <see cref="Dto.FileType"/> from a <see cref="Domain.FileType"/>.
/// </summary>
[ScopedLifetime]
internal sealed class FileTypeCreator :
    ICreator<Domain.FileType, Dto.FileType>,
    ICreator<Dto.FileType, Domain.FileType>
{
    /// <inheritdoc />
    public ValueTask<Dto.FileType> CreateAsync(Domain.FileType source)
    {
        // Any value outside the five arms, such as an undefined integer cast to the enum, throws
        // NotSupportedException instead of being passed through.
        var fileType = source switch
        {
            Domain.FileType.OriginalFile => Dto.FileType.OriginalFile,
            Domain.FileType.FinalAnonymized => Dto.FileType.FinalAnonymized,
            Domain.FileType.IntermediateAnonymized => Dto.FileType.IntermediateAnonymized,
            Domain.FileType.ActiveProcessFile => Dto.FileType.ActiveProcessFile,
            Domain.FileType.ProcessMetadata => Dto.FileType.ProcessMetadata,
            _ => throw new NotSupportedException($"FileType {source} is unknown"),
        };

        return ValueTask.FromResult(fileType);
    }

    /// <inheritdoc />
    public ValueTask<Domain.FileType> CreateAsync(Dto.FileType source)
    {
        // This switch matches the one above arm for arm; a member present in only one of them
        // throws when it is converted in the other direction.
        var fileType = source switch
        {
            Dto.FileType.OriginalFile => Domain.FileType.OriginalFile,
            Dto.FileType.FinalAnonymized => Domain.FileType.FinalAnonymized,
            Dto.FileType.IntermediateAnonymized => Domain.FileType.IntermediateAnonymized,
            Dto.FileType.ActiveProcessFile => Domain.FileType.ActiveProcessFile,
            Dto.FileType.ProcessMetadata => Domain.FileType.ProcessMetadata,
            _ => throw new NotSupportedException($"FileType {source} is unknown"),
        };

        return ValueTask.FromResult(fileType);
    }
}
