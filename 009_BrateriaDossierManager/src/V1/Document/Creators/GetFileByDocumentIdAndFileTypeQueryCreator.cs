/*
 * Maps a DossierManager document-file query onto the Dossiers service's query by copying the
 * document id and converting the optional file type.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Contracts.V1.Document.Query;
using Brateria.Dossiers.Contracts.V1.File.Dto;
using Brateria.Dossiers.Contracts.V1.File.Enums;
using Brateria.Dossiers.Contracts.V1.File.Query;

namespace Brateria.DossierManager.V1.Document.Creators;

[ScopedLifetime]
internal sealed class GetFileByDocumentIdAndFileTypeQueryCreator :
    ICreator<GetDocumentFileQuery?, GetFileByDocumentIdAndFileTypeQuery?>
{
    public ValueTask<GetFileByDocumentIdAndFileTypeQuery?> CreateAsync(GetDocumentFileQuery source)
    {
        var result = new GetFileByDocumentIdAndFileTypeQuery()
        {
            DocumentId = source.DocumentId,
            FileType = source.FileType.HasValue ? (FileType?)source.FileType.GetValueOrDefault() : null
        };

        return new ValueTask<GetFileByDocumentIdAndFileTypeQuery?>(result);
    }
}
