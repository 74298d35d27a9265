/*
 * Runs the anonymize and validate commands through their MediatR handlers against the fixture's
 * PostgreSQL database. A local processing server runs alongside. xUnit makes a new instance of the
 * class for each test, so InitializeAsync starts one server per test and DisposeAsync stops it.
 * Each test passes Outside to DocumentHost.StartOnAsync, which calls it while building the host,
 * so _baseUrl must already be set by then. The tests store documents with AddDocumentAsync, send
 * one command, and read the document back in a fresh scope. The assertions therefore show what the
 * handlers saved to the database, not objects still held in memory.
 */
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Brateria.Connectors.Enterprise.Services.Process;
using Brateria.Connectors.Enterprise.Settings;
using Brateria.Core.Exceptions;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Files.Contracts.V1.File.Query;
using Brateria.Stubs.ProcessingServer;
using Brateria.Tests.Dossiers.Persistence;
using Brateria.Users.Contracts.V1.IdPTenant.Dto;
using Brateria.Users.Contracts.V1.IdPTenant.Query;
using FileEntity = Brateria.Dossiers.Domain.Entities.File;

namespace Brateria.Tests.Dossiers.Document;

/// <summary>
/// Anonymizing and validating through their handlers on PostgreSQL (the locks are set-based updates),
/// with the processing-system stand-in on a loopback port; the
/// Files and Users modules answer the file path and identity-provider id.
/// </summary>
public sealed class DocumentProcessingTests(PostgresServer database) : IClassFixture<PostgresServer>, IAsyncLifetime
{
    /// <summary>
    /// Both fields are set by InitializeAsync before a test body runs, and Outside reads _baseUrl
    /// when the host is built.
    /// </summary>
    private WebApplication _server = null!;
    private Uri _baseUrl = null!;

    public async Task InitializeAsync()
    {
        // Port 0 lets the operating system pick a free port, so tests running side by side do not
        // collide.
        _server = ProcessingServerApp.Build(["--urls", "http://127.0.0.1:0"]);
        await _server.StartAsync();
        // The bound address can only be known once the server has started; with one --urls entry,
        // Urls holds one address.
        _baseUrl = new Uri(_server.Urls.First());
    }

    public async Task DisposeAsync()
    {
        await _server.StopAsync();
        await _server.DisposeAsync();
    }

    /// <summary>
    /// Runs inside the DocumentHost constructor, after the Dossiers module's own registrations and
    /// before the provider is built.
    /// </summary>
    private void Outside(IServiceCollection services)
    {
        services.AddHttpClient();
        // The process services call the server started for this test, at whatever port it was
        // given.
        services.Configure<ProcessReprocessOptions>(o => o.BaseUrl = _baseUrl.ToString());
        services.AddScoped<IProcessService, ProcessService>();
        services.AddScoped<IProcessReProcessService, ProcessReProcessService>();
        // These two handlers answer the Files and Users queries that the document handlers send
        // through MediatR, so those modules need no setup.
        services.AddTransient<IRequestHandler<GetFilePathByExternalIdQuery, string>, FilePaths>();
        services.AddTransient<IRequestHandler<GetIdPIdQuery, GetIdPIdResponseDto>, IdentityProvider>();
    }

    [Fact]
    public async Task Anonymizing_queues_the_document_and_stores_the_process_id_the_processing_system_gives()
    {
        var (host, dossierId) = await DocumentHost.StartOnAsync(database.ConnectionString, Outside, "IsTenantHandler");
        using var _ = host;
        // The change hook adds an OriginalFile before the first save, which gives the document a
        // file to anonymize; the next test leaves it out.
        var document = await host.AddDocumentAsync(dossierId, "besluit.pdf", ["Openbaar"], DocumentState.New,
            d => d.Files.Add(new FileEntity { Id = Guid.NewGuid(), DocumentId = d.Id, FileType = FileType.OriginalFile, Extension = ".pdf" }));

        var response = await host.Send(new AnonymizeDocumentCommand
        {
            Document = new AnonymizeDocumentRequestDto { DocumentId = document.Id, DossierId = dossierId }
        });

        // The document is read back in a new scope, so ProcessId and ProcessState are the values
        // the handler saved.
        var queued = await host.GetDocumentAsync(document.Id);
        Assert.NotNull(response.ProcessId);
        Assert.Equal(response.ProcessId, queued!.ProcessId);
        Assert.Equal(DocumentState.Queued, queued.ProcessState);
    }

    [Fact]
    public async Task A_request_under_another_dossier_leaves_the_document_and_one_without_a_processable_file_is_put_in_error()
    {
        // The same document is used first for the wrong-dossier request and then for the no-file
        // request.
        var (host, dossierId) = await DocumentHost.StartOnAsync(database.ConnectionString, Outside, "IsTenantHandler");
        using var _ = host;
        var document = await host.AddDocumentAsync(dossierId, "leeg.pdf", state: DocumentState.New);

        // A dossier id one above the real one does not match the document, so validation refuses
        // the request.
        await Assert.ThrowsAsync<ValidationException>(() => host.Send(new AnonymizeDocumentCommand
        {
            Document = new AnonymizeDocumentRequestDto { DocumentId = document.Id, DossierId = dossierId + 1 }
        }));
        // ProcessState is still null, so the mismatched request changed nothing on the document.
        Assert.Null((await host.GetDocumentAsync(document.Id))!.ProcessState);

        // This time the dossier is right, but the document has no files at all, so the request is
        // still refused.
        await Assert.ThrowsAsync<ValidationException>(() => host.Send(new AnonymizeDocumentCommand
        {
            Document = new AnonymizeDocumentRequestDto { DocumentId = document.Id, DossierId = dossierId }
        }));

        var failed = await host.GetDocumentAsync(document.Id);
        // Unlike the mismatch, this refusal is written to the document: the error state, a fixed
        // system note, and no process id.
        Assert.Equal(DocumentState.Error, failed!.ErrorState);
        Assert.Equal("No processable file on document.", failed.SystemNote);
        Assert.Null(failed.ProcessId);
    }

    [Fact]
    public async Task Validating_sends_the_documents_for_reprocessing_and_stores_each_process_id_then_releases_the_locks()
    {
        var (host, dossierId) = await DocumentHost.StartOnAsync(database.ConnectionString, Outside, "IsTenantHandler");
        using var _ = host;
        // The first document keeps the default Anonymized state and the second is Saved; both are
        // accepted for validation.
        var first = await host.AddDocumentAsync(dossierId, "besluit.pdf", change: WithProcessFiles);
        var second = await host.AddDocumentAsync(dossierId, "bijlage.pdf", state: DocumentState.Saved, change: WithProcessFiles);

        var response = await host.Send(new ValidateDocumentsCommand
        {
            Documents = new ValidateDocumentsRequestDto { DossierId = dossierId, DocumentIds = [first.Id, second.Id] }
        });

        var validated = await host.GetDocumentAsync(first.Id);
        // Both key lists are sorted, because the order of keys in the response dictionary is not
        // fixed.
        Assert.Equal(new[] { first.Id, second.Id }.Order(), response.DocumentProcessIds.Keys.Order());
        Assert.Equal(response.DocumentProcessIds[first.Id], validated!.ProcessId);
        Assert.Equal(response.ManualValidationUrl, validated.ManualValidationUrl);
        // Once the handler has stored the process ids, no user holds a lock on the document.
        Assert.Null(validated.LockedByUserId);
        // Validating until the processing system calls back.
        Assert.Equal(DocumentState.Validating, validated.ProcessState);
    }

    [Fact]
    public async Task A_document_that_is_not_processed_yet_is_not_sent_for_validation()
    {
        var (host, dossierId) = await DocumentHost.StartOnAsync(database.ConnectionString, Outside, "IsTenantHandler");
        using var _ = host;
        var fresh = await host.AddDocumentAsync(dossierId, "nieuw.pdf", state: DocumentState.New, change: WithProcessFiles);

        // A document still in the New state is refused with an InvalidOperationException rather
        // than a ValidationException.
        var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => host.Send(new ValidateDocumentsCommand
        {
            Documents = new ValidateDocumentsRequestDto { DossierId = dossierId, DocumentIds = [fresh.Id] }
        }));

        var stored = await host.GetDocumentAsync(fresh.Id);
        Assert.Null(stored!.ProcessId);
        Assert.Equal(DocumentState.Error, stored.ErrorState);
        // The exception's message is the same text the handler stores as the document's system
        // note.
        Assert.Equal(refused.Message, stored.SystemNote);
    }

    /// <summary>
    /// Adds an active process file and its JSON metadata file, the pair the validation tests give
    /// every document they send.
    /// </summary>
    private static void WithProcessFiles(Brateria.Dossiers.Domain.Entities.Document document)
    {
        document.Files.Add(new FileEntity { Id = Guid.NewGuid(), DocumentId = document.Id, FileType = FileType.ActiveProcessFile, Extension = ".pdf" });
        document.Files.Add(new FileEntity { Id = Guid.NewGuid(), DocumentId = document.Id, FileType = FileType.ProcessMetadata, Extension = ".json" });
    }

    private sealed class FilePaths : IRequestHandler<GetFilePathByExternalIdQuery, string>
    {
        /// <summary>
        /// Builds the path from the external id, so each file gets its own path.
        /// </summary>
        public Task<string> Handle(GetFilePathByExternalIdQuery request, CancellationToken cancellationToken) =>
            Task.FromResult($"/storage/files/{request.ExternalId}");
    }

    private sealed class IdentityProvider : IRequestHandler<GetIdPIdQuery, GetIdPIdResponseDto>
    {
        /// <summary>
        /// Returns one fixed identity-provider id, whatever the request asks.
        /// </summary>
        public Task<GetIdPIdResponseDto> Handle(GetIdPIdQuery request, CancellationToken cancellationToken) =>
            Task.FromResult(new GetIdPIdResponseDto { Id = "idp-1" });
    }
}
