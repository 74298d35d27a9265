using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Tests.Dossiers.Persistence;

namespace Brateria.Tests.Dossiers.Document;

/// <summary>
/// The upload through its handler on PostgreSQL, where the document number is allocated by SQL.
/// </summary>
public sealed class DocumentUploadTests(PostgresServer server) : IClassFixture<PostgresServer>
{
    [Fact]
    public async Task Uploads_are_numbered_in_turn_and_an_unsupported_extension_is_kept_as_failed()
    {
        var (host, dossierId) = await DocumentHost.StartOnAsync(server.ConnectionString, "IsTenantHandler");
        using var _ = host;

        var first = await host.Send(new CreateDocumentCommand
        {
            Document = new CreateDocumentRequestDto { DossierId = dossierId, FileName = "besluit.pdf", DocumentHash = "a1" }
        });
        var second = await host.Send(new CreateDocumentCommand
        {
            Document = new CreateDocumentRequestDto { DossierId = dossierId, FileName = "export.backup", DocumentHash = "b2" }
        });

        var stored = await host.GetDocumentAsync(first.DocumentId!.Value);
        var failed = await host.GetDocumentAsync(second.DocumentId!.Value);
        Assert.Equal([1, 2], new[] { first.DossierDocumentId, second.DossierDocumentId });
        Assert.Equal("besluit", stored!.FileName);
        Assert.Equal(DocumentState.New, stored.State);
        Assert.Equal(DocumentState.Failure, failed!.ErrorState);
        Assert.Equal(".err", failed.OriginalFileExtension);
        Assert.Equal("File extension not supported", failed.SystemNote);
    }
}
