/*
 * Drives the document handlers through DocumentHost, with each test starting its own host and
 * dossier and disposing them at the end. Documents, subsets, page comments and activities are
 * seeded through the host's AddDocumentAsync or directly through repositories resolved by Use. The
 * results are then read back through MediatR queries or GetDocumentAsync. Validation is exercised
 * without a handler: the test resolves the IValidator for the request DTO and runs it, so it sees
 * the exact error list. Data seeded in one call on a host is visible to the next call on the same
 * host.
 */
using FluentValidation;
using FluentValidation.Results;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Query;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Tests.Dossiers.Document;

/// <summary>
/// The document jobs through their handlers: browse (by dossier, by subset, used tags), edit tags,
/// page comments, and the rules on tags and file names.
/// </summary>
public sealed class DocumentJobTests
{
    [Fact]
    public async Task Browse_lists_the_visible_documents_with_translated_notes_and_the_tags_they_use()
    {
        var (host, dossierId) = await DocumentHost.StartAsync();
        // StartAsync hands back a tuple, so the host is bound to a discard with using to dispose
        // it when the test ends.
        using var _ = host;
        await host.AddDocumentAsync(dossierId, "besluit.pdf", ["Besluit", "Openbaar"]);
        // The English system note is stored as given; the assertion below expects it translated on
        // the way out.
        await host.AddDocumentAsync(dossierId, "mail.xyz", ["Openbaar"], DocumentState.Error,
            d => d.SystemNote = "File extension not supported");
        // Still being imported and not in error: not shown yet.
        await host.AddDocumentAsync(dossierId, "upload.pdf", ["Concept"], DocumentState.ImportPending);

        // Paging starts at zero here: page 0 of size 10 must return both visible documents.
        var list = await host.Send(new GetDocumentsByDossierIdQuery { DossierId = dossierId, Page = 0, PageSize = 10 });
        var tags = await host.Send(new GetUsedDocumentTagsByDossierIdQuery { DossierId = dossierId });

        // Three documents are seeded and the import-pending one is hidden; the error document
        // still counts, which gives 2.
        Assert.Equal(2, list.Total);
        Assert.Equal(["besluit.pdf", "mail.xyz"], list.Documents.Select(d => d.FileName).Order());
        // A caller who is not a global administrator reads the note in the portal's language.
        Assert.Equal("Dit bestandstype wordt niet ondersteund.", list.Documents.Single(d => d.FileName == "mail.xyz").SystemNote);
        // Used tags come from every document, including the hidden import-pending one that
        // contributes Concept. Each tag appears once and the list is sorted: Openbaar is on two
        // documents but comes back once, and Concept sits between Besluit and Openbaar although it
        // was added last.
        Assert.Equal(["Besluit", "Concept", "Openbaar"], tags.Tags);
    }

    [Fact]
    public async Task Browse_by_subset_returns_only_the_documents_in_the_subset()
    {
        var (host, dossierId) = await DocumentHost.StartAsync();
        using var _ = host;
        // Only this document's id is linked to the subset later; the second document stays outside
        // it.
        var inSubset = await host.AddDocumentAsync(dossierId, "bijlage.pdf");
        await host.AddDocumentAsync(dossierId, "overig.pdf");
        var subsetId = await host.Use<ISubsetRepository, Guid>(r => r.CreateSubsetAsync(new Subset
        {
            Id = Guid.NewGuid(), DossierId = dossierId, TenantId = host.TenantId, Name = "Deelbesluit 1",
            CreatedByUserId = host.UserId, CreatedAt = DateTime.UtcNow
        }));
        // The true is never read; it only gives the lambda the Task<T> shape this Use overload
        // takes.
        await host.Use<ISubsetRepository, bool>(async r =>
        {
            await r.AddDocumentsToSubsetAsync(subsetId, [inSubset.Id]);
            return true;
        });

        var documents = await host.Send(new GetDocumentsBySubsetIdQuery { DossierId = dossierId, SubsetId = subsetId });

        var document = Assert.Single(documents);
        Assert.Equal(inSubset.Id, document.DocumentId);
        // Each listed document carries the names of the subsets it belongs to.
        Assert.Equal(["Deelbesluit 1"], document.SubsetNames);
    }

    [Fact]
    public async Task Editing_tags_replaces_them_on_the_document()
    {
        var (host, dossierId) = await DocumentHost.StartAsync();
        using var _ = host;
        var document = await host.AddDocumentAsync(dossierId, "besluit.pdf", ["Oud"]);

        // The command takes the full new tag list, not additions, so Oud is absent from the
        // result.
        await host.Send(new UpdateDocumentTagsCommand
        {
            Document = new UpdateDocumentTagsRequestDto { DocumentId = document.Id, Tags = ["Nieuw", "Openbaar"] }
        });

        var shown = await host.Send(new GetDocumentByIdQuery { DocumentId = document.Id });
        Assert.Equal(["Nieuw", "Openbaar"], shown.Tags);
    }

    [Fact]
    public async Task Tags_that_repeat_regardless_of_case_or_an_unknown_document_are_refused()
    {
        var (host, dossierId) = await DocumentHost.StartAsync();
        using var _ = host;
        var document = await host.AddDocumentAsync(dossierId, "besluit.pdf");

        // Openbaar and openbaar differ only in case and still count as a repeat.
        var repeated = await Validate(host, new UpdateDocumentTagsRequestDto { DocumentId = document.Id, Tags = ["Openbaar", "openbaar"] });
        var unknownId = Guid.NewGuid();
        // A fresh Guid matches no stored document, so the existence rule fires.
        var unknown = await Validate(host, new UpdateDocumentTagsRequestDto { DocumentId = unknownId, Tags = ["Openbaar"] });
        var fine = await Validate(host, new UpdateDocumentTagsRequestDto { DocumentId = document.Id, Tags = ["Openbaar", "Besluit"] });

        // Assert.Single also proves that each bad request yields exactly one error, not one per
        // tag or per rule.
        Assert.Equal("Tags must occur  only once.", Assert.Single(repeated.Errors).ErrorMessage);
        Assert.Equal($"Document with id {unknownId} does not exist", Assert.Single(unknown.Errors).ErrorMessage);
        Assert.True(fine.IsValid);
    }

    [Fact]
    public async Task A_file_name_must_be_five_to_150_characters_without_illegal_characters()
    {
        var (host, dossierId) = await DocumentHost.StartAsync();
        using var _ = host;
        var document = await host.AddDocumentAsync(dossierId, "besluit.pdf");

        // a.pd has four characters, one below the minimum of five.
        var tooShort = await Validate(host, new UpdateDocumentFileNameRequestDto { DocumentId = document.Id, FileName = "a.pd" });
        // The length is fine, so only the refused slash fails.
        var illegal = await Validate(host, new UpdateDocumentFileNameRequestDto { DocumentId = document.Id, FileName = "map/besluit.pdf" });
        // Spaces and digits are accepted in a file name.
        var fine = await Validate(host, new UpdateDocumentFileNameRequestDto { DocumentId = document.Id, FileName = "besluit 2024.pdf" });

        // Only the failing property is checked here, not the wording of the length message.
        Assert.Equal("FileName", Assert.Single(tooShort.Errors).PropertyName);
        Assert.StartsWith("De bestandsnaam mag de volgende tekens niet bevatten", Assert.Single(illegal.Errors).ErrorMessage);
        Assert.True(fine.IsValid);
    }

    [Fact]
    public async Task Page_comments_are_listed_per_document_and_deleted_one_at_a_time()
    {
        var (host, dossierId) = await DocumentHost.StartAsync();
        using var _ = host;
        var document = await host.AddDocumentAsync(dossierId, "besluit.pdf");
        var other = await host.AddDocumentAsync(dossierId, "mail.pdf");
        // The returned comment id is kept for the delete below.
        var first = await AddCommentAsync(host, document, 1, "Naam lakken");
        await AddCommentAsync(host, document, 3, "Pagina dubbel");
        // This comment is on another document in the same dossier. It is excluded when a
        // DocumentId is given and included when it is not.
        await AddCommentAsync(host, other, 2, "Ander document");

        var before = await host.Send(new GetPageCommentsQuery
        {
            DossierId = dossierId, DocumentId = document.Id, SortByField = "PageNumber", PageNumber = 0, PageSize = 10
        });
        await host.Send(new DeletePageCommentCommand { PageComment = new DeletePageCommentRequestDto { DocumentId = document.Id, Id = first } });
        var after = await host.Send(new GetPageCommentsQuery
        {
            DossierId = dossierId, DocumentId = document.Id, SortByField = "PageNumber", PageNumber = 0, PageSize = 10
        });
        // Without a DocumentId the query spans the whole dossier. After the delete, Pagina dubbel
        // and Ander document remain, which gives 2.
        var wholeDossier = await host.Send(new GetPageCommentsQuery
        {
            DossierId = dossierId, SortByField = "PageNumber", PageNumber = 0, PageSize = 10
        });

        // These are the page 1 and page 3 comments of the first document; the other document's
        // comment is left out.
        Assert.Equal(2, before.Total);
        Assert.Equal(["Naam lakken", "Pagina dubbel"], before.DocumentComments.Select(c => c.CommentText).Order());
        Assert.Equal("Pagina dubbel", Assert.Single(after.DocumentComments).CommentText);
        Assert.Equal(2, wholeDossier.Total);
    }

    [Fact]
    public async Task A_page_comment_saved_again_under_its_id_is_updated()
    {
        var (host, dossierId) = await DocumentHost.StartAsync();
        using var _ = host;
        var document = await host.AddDocumentAsync(dossierId, "besluit.pdf");
        var id = await AddCommentAsync(host, document, 1, "Naam lakken");

        // Reusing the id of an existing comment must overwrite it in place rather than add a
        // second row, which the Assert.Single below checks.
        await host.Use<IPageCommentRepository, Guid>(r => r.CreateOrUpdateDocumentCommentAsync(new PageComment
        {
            Id = id, DocumentId = document.Id, DossierId = dossierId, PageNumber = 1,
            CommentText = "Naam en adres lakken", Creator = "behandelaar", TimeStamp = DateTime.UtcNow
        }));
        var comments = await host.Send(new GetPageCommentsQuery
        {
            DossierId = dossierId, DocumentId = document.Id, SortByField = "PageNumber", PageNumber = 0, PageSize = 10
        });

        Assert.Equal("Naam en adres lakken", Assert.Single(comments.DocumentComments).CommentText);
    }

    [Fact]
    public async Task Removing_takes_the_children_along_and_only_a_restore_from_the_top_brings_them_back_as_saved()
    {
        // The caller gets the IsTenantHandler role for the remove and restore commands.
        var (host, dossierId) = await DocumentHost.StartAsync("IsTenantHandler");
        using var _ = host;
        var parent = await host.AddDocumentAsync(dossierId, "bijlagen.zip");
        // The child points to the parent both as its direct parent and as its root, so removing
        // the parent reaches it.
        var child = await host.AddDocumentAsync(dossierId, "brief.pdf", change: d =>
        {
            d.ParentDocumentId = parent.Id;
            d.RootDocumentId = parent.Id;
            d.HierarchyString = "1.2";
        });

        // Only the parent id is sent, yet the child is removed with it.
        await host.Send(new MarkDocumentsRemovedCommand
        {
            Documents = new MarkDocumentsRemovedRequestDto
            {
                DossierId = dossierId, DocumentIds = [parent.Id], Comment = "Buiten verzoek", RefusalGround = "5.1.2e"
            }
        });
        var removedChild = await host.GetDocumentAsync(child.Id);
        // Restoring a child whose parent is still removed is refused. The test expects an
        // AggregateException whose message names the child's id.
        var childAlone = await Assert.ThrowsAsync<AggregateException>(() => host.Send(new RestoreDocumentsCommand
        {
            Documents = new RestoreDocumentsRequestDto { DossierId = dossierId, DocumentIds = [child.Id] }
        }));
        // Restoring the parent, the top of the tree, brings the child back as well.
        await host.Send(new RestoreDocumentsCommand
        {
            Documents = new RestoreDocumentsRequestDto { DossierId = dossierId, DocumentIds = [parent.Id] }
        });
        var restoredParent = await host.GetDocumentAsync(parent.Id);
        var restoredChild = await host.GetDocumentAsync(child.Id);

        Assert.True(removedChild!.IsRemoved);
        Assert.Contains(child.Id.ToString(), childAlone.Message);
        Assert.False(restoredParent!.IsRemoved);
        Assert.False(restoredChild!.IsRemoved);
        // The restore also clears the comment written at removal and sets the state back to Saved.
        Assert.Null(restoredParent.CommentFromRemoving);
        Assert.Equal(DocumentState.Saved, restoredParent.State);
    }

    [Fact]
    public async Task A_general_update_from_the_processing_system_applies_name_comment_and_tags_and_removes_when_asked()
    {
        var (host, dossierId) = await DocumentHost.StartAsync();
        using var _ = host;
        var document = await host.AddDocumentAsync(dossierId, "scan.pdf", ["Oud"]);

        // Tags arrive as one string separated by |. Besluit|Openbaar becomes two tags and replaces
        // Oud.
        await host.Send(new UpdateDocumentMetadataCommand
        {
            DocumentMetadata = new UpdateDocumentMetadataRequestDto
            {
                DocumentId = document.Id, DossierId = dossierId, ExternalTenantId = host.TenantExternalId,
                CalleeAction = Brateria.Dossiers.Contracts.V1.Document.Enums.ActionType.General,
                FileName = "besluit.pdf", Comment = "Gelakt", DocumentTags = "Besluit|Openbaar",
                IsRemoved = true, CommentFromRemoving = "Niet openbaar"
            }
        });

        var updated = await host.GetDocumentAsync(document.Id);
        Assert.Equal("besluit.pdf", updated!.FileName);
        Assert.Equal("Gelakt", updated.Comment);
        Assert.Equal(["Besluit", "Openbaar"], updated.Tags);
        Assert.True(updated.IsRemoved);
        Assert.Equal("Niet openbaar", updated.CommentFromRemoving);
        // The state stays as it was: a general update is no processing step.
        Assert.Equal(DocumentState.Anonymized, updated.State);
    }

    [Fact]
    public async Task Recovery_clears_an_error_but_a_late_processing_step_needs_a_global_administrator()
    {
        // IsIdpTenantAdmin is the caller's only role, which per the test's name does not make it a
        // global administrator.
        var (host, dossierId) = await DocumentHost.StartAsync("IsIdpTenantAdmin");
        using var _ = host;
        // A document in error after unpacking, with a system note that recovery should clear.
        var failed = await host.AddDocumentAsync(dossierId, "kapot.pdf", change: d =>
        {
            d.ErrorState = DocumentState.Failure;
            d.IsUnpacked = true;
            d.SystemNote = "Conversion failed";
        });
        // A document in the late Finalizing step, also unpacked, sent in the same recovery
        // request.
        var finalizing = await host.AddDocumentAsync(dossierId, "bezig.pdf", change: d =>
        {
            d.ProcessState = DocumentState.Finalizing;
            d.IsUnpacked = true;
        });

        await host.Send(new RecoverFaultyDocumentsCommand
        {
            RequestData = new RecoverFaultyDocumentsRequestDto { DossierId = dossierId, DocumentIds = [failed.Id, finalizing.Id] }
        });

        var recovered = await host.GetDocumentAsync(failed.Id);
        var stillFinalizing = await host.GetDocumentAsync(finalizing.Id);
        // Recovery drops the error state, returns the document to Saved and empties the note
        // rather than nulling it.
        Assert.Null(recovered!.ErrorState);
        Assert.Equal(DocumentState.Saved, recovered.State);
        Assert.Equal("", recovered.SystemNote);
        // This document is left untouched because the caller lacks the global administrator right
        // this step needs.
        Assert.Equal(DocumentState.Finalizing, stillFinalizing!.ProcessState);
    }

    [Fact]
    public async Task The_activity_log_reads_the_portals_day_first_dates()
    {
        var (host, dossierId) = await DocumentHost.StartAsync();
        using var _ = host;
        var document = await host.AddDocumentAsync(dossierId, "besluit.pdf", change: d => d.SeqSynced = true);
        // The activity is saved straight through the repository; the true is never read.
        await host.Use<IActivityRepository, bool>(async r =>
        {
            await r.SaveAsync(new DocumentActivity
            {
                DossierId = dossierId, DocumentId = document.Id, TimeStamp = new DateTime(2026, 1, 10, 12, 0, 0),
                UserName = "behandelaar", Type = DocumentActivityType.StateUpdated
            });
            return true;
        });

        // 2 January, as the portal sends it.
        var since = await host.Send(new GetDocumentActivitiesQuery { DossierId = dossierId, DocumentId = document.Id, FromTimestamp = "02/01/2026 00:00:00" });

        // This passes only if the portal string is read day first. Read month first, it would fall
        // after the activity's timestamp and the list would be empty.
        Assert.Single(since.Activities);
    }

    /// <summary>
    /// Resolves the validator registered for the DTO's type in its own scope and runs it, returning
    /// the full result instead of throwing.
    /// </summary>
    private static Task<ValidationResult> Validate<T>(DocumentHost host, T dto) =>
        host.Use<IValidator<T>, ValidationResult>(v => v.ValidateAsync(dto));

    /// <summary>
    /// Each call uses a fresh id, so it always creates a comment, and the returned id allows a
    /// later update or delete. DossierId is taken from the document, so the comment lands in that
    /// document's dossier.
    /// </summary>
    private static Task<Guid> AddCommentAsync(DocumentHost host, Brateria.Dossiers.Domain.Entities.Document document, int page, string text) =>
        host.Use<IPageCommentRepository, Guid>(r => r.CreateOrUpdateDocumentCommentAsync(new PageComment
        {
            Id = Guid.NewGuid(), DocumentId = document.Id, DossierId = document.DossierId, PageNumber = page,
            CommentText = text, Creator = "behandelaar", TimeStamp = DateTime.UtcNow
        }));
}
