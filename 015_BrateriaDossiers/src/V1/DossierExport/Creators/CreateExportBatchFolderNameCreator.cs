/*
 * Maps each of three file types to a fixed folder label string, and throws NotSupportedException
 * for any other file type, so a newly added file type fails here until it is given a label.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.File.Enums;

namespace Brateria.Dossiers.V1.DossierExport.Creators;

[ScopedLifetime]
public class CreateExportBatchFolderNameCreator : ICreator<FileType, string>
{
    public ValueTask<string> CreateAsync(FileType source) => new(source switch
    {
        FileType.OriginalDocument => "Origineel",
        FileType.AnonymizedDocument => "Geanonimiseerd",
        FileType.Completion => "Tussentijds",
        _ => throw new NotSupportedException($"FileType {source} is unknown for export folder names")
    });
}
