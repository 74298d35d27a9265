/*
 * Checks that `CreateFileIfNotExistsCommand` returns the existing file when one of the same type
 * already exists for the document. It also checks that `GetFileByDocumentIdAndFileTypeQuery` finds
 * files by type, returns null when none exists, and reports names built from the document's
 * current name except for the original file.
 */
using Brateria.Dossiers.Contracts.V1.File.Command;
using Brateria.Dossiers.Contracts.V1.File.Dto;
using Brateria.Dossiers.Contracts.V1.File.Enums;
using Brateria.Dossiers.Contracts.V1.File.Query;
using Brateria.Tests.Dossiers.Document;

namespace Brateria.Tests.Dossiers.DocumentFiles;

/// <summary>
/// The files of a document on the dossier side: stored once per type, found by document and type,
/// named after the document.
/// </summary>
public sealed class FileJobTests
{
    [Fact]
    public async Task A_file_is_stored_once_per_type_and_found_under_the_documents_name()
    {
        var (host, dossierId) = await DocumentHost.StartAsync();
        using var _ = host;
        // The document's display name is changed to differ from the uploaded name, so the two
        // naming cases can be told apart.
        var document = await host.AddDocumentAsync(dossierId, "besluit.pdf", change: d => d.FileName = "Besluit 2024");

        var original = await host.Send(new CreateFileIfNotExistsCommand { File = new CreateFileIfNotExistsRequestDto { DocumentId = document.Id, FileType = FileType.OriginalFile, Extension = ".pdf" } });
        // A second create for the same document and type must return the first file's id rather
        // than add a row.
        var again = await host.Send(new CreateFileIfNotExistsCommand { File = new CreateFileIfNotExistsRequestDto { DocumentId = document.Id, FileType = FileType.OriginalFile, Extension = ".pdf" } });
        var intermediate = await host.Send(new CreateFileIfNotExistsCommand { File = new CreateFileIfNotExistsRequestDto { DocumentId = document.Id, FileType = FileType.IntermediateAnonymized, Extension = ".pdf" } });

        var foundOriginal = await host.Send(new GetFileByDocumentIdAndFileTypeQuery { DocumentId = document.Id, FileType = FileType.OriginalFile });
        var foundIntermediate = await host.Send(new GetFileByDocumentIdAndFileTypeQuery { DocumentId = document.Id, FileType = FileType.IntermediateAnonymized });
        // No process-metadata file was created, so the query is expected to return null rather
        // than throw.
        var missing = await host.Send(new GetFileByDocumentIdAndFileTypeQuery { DocumentId = document.Id, FileType = FileType.ProcessMetadata });

        Assert.Equal(original.FileId, again.FileId);
        Assert.NotEqual(original.FileId, intermediate.FileId);
        Assert.Equal(original.FileId, foundOriginal.FileId);
        // The original file keeps the uploaded name, while other types are named from the document
        // name plus extension: "Besluit 2024" + ".pdf".
        Assert.Equal("besluit.pdf", foundOriginal.FileName);
        Assert.Equal("Besluit 2024.pdf", foundIntermediate.FileName);
        Assert.Null(missing);
    }
}
