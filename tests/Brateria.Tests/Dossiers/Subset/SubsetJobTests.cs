/*
 * Drives subsets through their handlers on a document host, then runs the commands' validators on
 * their own to check the rules. One test takes a subset through creation, renaming, comment, tags,
 * status, adding and removing documents, listing and deletion, and reads it back before and after
 * the edits. The other tests build commands and pass them to Validate, which returns a
 * FluentValidation result, so they can assert on error messages and counts instead of catching
 * exceptions. Each test starts its own host with a fresh dossier and disposes it when it ends.
 * Subsets are created with the internal create command, which carries user and tenant ids
 * explicitly, while edits use the contract commands that wrap request DTOs.
 */
using FluentValidation;
using FluentValidation.Results;
using Brateria.Dossiers.Contracts.V1.Document.Query;
using Brateria.Dossiers.Contracts.V1.Subset.Command;
using Brateria.Dossiers.Contracts.V1.Subset.Dto;
using Brateria.Dossiers.Contracts.V1.Subset.Query;
using Brateria.Settings.Contracts.V1.Constants;
using Brateria.Tests.Dossiers.Document;
using InternalCreateSubsetCommand = Brateria.Dossiers.V1.Subset.Features.CreateSubset.CreateSubsetCommand;

namespace Brateria.Tests.Dossiers.Subsets;

/// <summary>
/// Job M through the handlers: create a subset as the API maps it, edit it, fill and empty it,
/// list and delete it; then the rules on names, tags and document ids.
/// </summary>
public sealed class SubsetJobTests
{
    [Fact]
    public async Task A_subset_is_created_edited_filled_listed_and_deleted()
    {
        // StartAsync returns the host together with a dossier created in it, and the discard using
        // disposes the host when the test ends.
        var (host, dossierId) = await DocumentHost.StartAsync();
        using var _ = host;
        var first = await host.AddDocumentAsync(dossierId, "besluit.pdf");
        var second = await host.AddDocumentAsync(dossierId, "bijlage.pdf");
        // A random status key, so the later equality check can only pass if the update stored this
        // value and not the default status.
        var newStatus = Guid.NewGuid();

        // The internal create command is sent instead of the contract command, with user and
        // tenant taken straight from the host.
        var created = await host.Send(new InternalCreateSubsetCommand
        {
            DossierId = dossierId, SubsetName = "Deelbesluit 1", UserId = host.UserId, TenantId = host.TenantId
        });
        // SubsetId is nullable on the result, and the null-forgiving Value throws here if creation
        // gave no id.
        var subsetId = created.SubsetId!.Value;
        // Read before any edit, so the assertions can check what a new subset starts with: the
        // name it was given and the new-status key from system settings.
        var fresh = await host.Send(new GetSubsetByIdQuery { SubsetId = subsetId });

        await host.Send(new UpdateSubsetNameCommand { Subset = new UpdateSubsetNameRequestDto { SubsetId = subsetId, SubsetName = "Deelbesluit A" } });
        await host.Send(new UpdateSubsetCommentCommand { Subset = new UpdateSubsetCommentRequestDto { SubsetId = subsetId, Comment = "Eerste tranche" } });
        await host.Send(new UpdateSubsetTagsCommand { Subset = new UpdateSubsetTagsRequestDto { SubsetId = subsetId, Tags = ["Openbaar", "Wob"] } });
        await host.Send(new UpdateUserStatusCommand { Subset = new UpdateUserStatusRequestDto { SubsetId = subsetId, UserStatusKey = newStatus } });
        // Both documents are added and then one is removed, so the member list must end with only
        // the first, which shows removal touches just the ids named.
        await host.Send(new AddDocumentsToSubsetCommand { Subset = new AddDocumentsToSubsetRequestDto { SubsetId = subsetId, DocumentIds = [first.Id, second.Id] } });
        await host.Send(new RemoveDocumentsFromSubsetCommand { Subset = new RemoveDocumentsFromSubsetRequestDto { SubsetId = subsetId, DocumentIds = [second.Id] } });

        // Assert.Single both checks that the dossier holds exactly one subset and unwraps it for
        // the field checks below.
        var listed = Assert.Single(await host.Send(new GetSubsetsByDossierIdQuery { DossierId = dossierId }));
        var tags = await host.Send(new GetUsedSubsetTagsByDossierIdQuery { DossierId = dossierId });
        // DocumentId is nullable and is cast to Guid, which throws if a document comes back
        // without an id.
        var members = (await host.Send(new GetDocumentsBySubsetIdQuery { DossierId = dossierId, SubsetId = subsetId }))
            .Select(d => (Guid)d.DocumentId!).ToList();

        // Deletion comes after every read, so the final checks can show the list is empty while a
        // document is still there.
        await host.Send(new DeleteSubsetCommand { Subset = new DeleteSubsetRequestDto { Id = subsetId } });

        Assert.Equal(SystemSettingsConstants.SubsetUserStatusNew, fresh.UserStatusKey);
        Assert.Equal("Deelbesluit 1", fresh.SubsetName);
        Assert.Equal(subsetId, listed.Id);
        Assert.Equal("Deelbesluit A", listed.SubsetName);
        Assert.Equal("Eerste tranche", listed.Comment);
        Assert.Equal(newStatus, listed.UserStatusKey);
        // The tags come back in the order in which they were set.
        Assert.Equal(["Openbaar", "Wob"], tags.Tags);
        Assert.Equal([first.Id], members);
        Assert.Empty(await host.Send(new GetSubsetsByDossierIdQuery { DossierId = dossierId }));
        // The second document, taken out of the subset earlier, can still be fetched after the
        // subset is deleted.
        Assert.NotNull(await host.GetDocumentAsync(second.Id));
    }

    [Fact]
    public async Task Names_must_be_five_to_255_characters_and_unique_in_the_dossier_regardless_of_case()
    {
        var (host, dossierId) = await DocumentHost.StartAsync();
        using var _ = host;
        await host.Send(new InternalCreateSubsetCommand { DossierId = dossierId, SubsetName = "Deelbesluit 1", UserId = host.UserId, TenantId = host.TenantId });
        // The second subset is the target for renaming onto the first subset's name in other
        // letters.
        var other = await host.Send(new InternalCreateSubsetCommand { DossierId = dossierId, SubsetName = "Deelbesluit 2", UserId = host.UserId, TenantId = host.TenantId });

        // Differs from the existing name only in case, so uniqueness must be compared
        // case-insensitively, and the message echoes the name as submitted.
        var taken = await Validate(host, new CreateSubsetCommand { Subset = new CreateSubsetRequestDto { DossierId = dossierId, SubsetName = "DEELBESLUIT 1" } });
        // Four characters, one below the minimum of five.
        var tooShort = await Validate(host, new CreateSubsetCommand { Subset = new CreateSubsetRequestDto { DossierId = dossierId, SubsetName = "Deel" } });
        var renamedOntoOther = await Validate(host, new UpdateSubsetNameCommand
        {
            Subset = new UpdateSubsetNameRequestDto { SubsetId = other.SubsetId, SubsetName = "deelbesluit 1" }
        });
        // A new name of valid length passes, which shows the other checks fail only for their own
        // reasons.
        var fine = await Validate(host, new CreateSubsetCommand { Subset = new CreateSubsetRequestDto { DossierId = dossierId, SubsetName = "Deelbesluit 3" } });

        Assert.Equal("Subset name 'DEELBESLUIT 1' is already used. Subset names must be unique within a dossier.", Assert.Single(taken.Errors).ErrorMessage);
        // PropertyName can be a nested path under the request DTO, so only its last segment is
        // compared.
        Assert.Equal("SubsetName", Assert.Single(tooShort.Errors).PropertyName.Split('.').Last());
        Assert.Single(renamedOntoOther.Errors);
        Assert.True(fine.IsValid);
    }

    [Fact]
    public async Task A_subset_may_keep_its_own_name_in_other_letters()
    {
        var (host, dossierId) = await DocumentHost.StartAsync();
        using var _ = host;
        var subset = await host.Send(new InternalCreateSubsetCommand { DossierId = dossierId, SubsetName = "Deelbesluit 1", UserId = host.UserId, TenantId = host.TenantId });

        // Recasing its own name is not a clash, so the uniqueness check must leave out the subset
        // being renamed.
        var recased = await Validate(host, new UpdateSubsetNameCommand
        {
            Subset = new UpdateSubsetNameRequestDto { SubsetId = subset.SubsetId, SubsetName = "DEELBESLUIT 1" }
        });

        Assert.True(recased.IsValid);
    }

    [Fact]
    public async Task Repeated_tags_or_document_ids_and_unknown_subsets_are_refused()
    {
        var (host, dossierId) = await DocumentHost.StartAsync();
        using var _ = host;
        var document = await host.AddDocumentAsync(dossierId, "besluit.pdf");
        var subset = await host.Send(new InternalCreateSubsetCommand { DossierId = dossierId, SubsetName = "Deelbesluit 1", UserId = host.UserId, TenantId = host.TenantId });
        var unknownId = Guid.NewGuid();

        // "Wob" and "wob" count as the same tag, so repeated tags are compared regardless of case.
        var repeatedTags = await Validate(host, new UpdateSubsetTagsCommand { Subset = new UpdateSubsetTagsRequestDto { SubsetId = subset.SubsetId, Tags = ["Wob", "wob"] } });
        var repeatedIds = await Validate(host, new AddDocumentsToSubsetCommand
        {
            Subset = new AddDocumentsToSubsetRequestDto { SubsetId = subset.SubsetId, DocumentIds = [document.Id, document.Id] }
        });
        // An empty list of document ids is refused; only the number of errors is checked.
        var emptyList = await Validate(host, new RemoveDocumentsFromSubsetCommand { Subset = new RemoveDocumentsFromSubsetRequestDto { SubsetId = subset.SubsetId, DocumentIds = [] } });
        // A random id matches no subset, so the existence check must fail with the id in its
        // message.
        var unknown = await Validate(host, new UpdateUserStatusCommand { Subset = new UpdateUserStatusRequestDto { SubsetId = unknownId, UserStatusKey = Guid.NewGuid() } });

        Assert.Equal("Tags must occur  only once.", Assert.Single(repeatedTags.Errors).ErrorMessage);
        Assert.Equal("Document ids must occur only once.", Assert.Single(repeatedIds.Errors).ErrorMessage);
        Assert.Single(emptyList.Errors);
        Assert.Equal($"Subset with id {unknownId} does not exist", Assert.Single(unknown.Errors).ErrorMessage);
    }

    [Fact]
    public async Task Editing_a_subset_that_is_gone_fails_and_the_list_needs_a_dossier_id()
    {
        var (host, _) = await DocumentHost.StartAsync();
        using var __ = host;

        // A random subset id leaves the update with no row to change, and that ends in
        // DBConcurrencyException.
        await Assert.ThrowsAsync<System.Data.DBConcurrencyException>(() =>
            host.Send(new UpdateSubsetNameCommand { Subset = new UpdateSubsetNameRequestDto { SubsetId = Guid.NewGuid(), SubsetName = "Deelbesluit" } }));
        // The list query is sent with no DossierId at all and must throw
        // RequiredPropertyIsNullException.
        await Assert.ThrowsAsync<Brateria.Common.Crosscutting.Exceptions.RequiredPropertyIsNullException>(() =>
            host.Send(new GetSubsetsByDossierIdQuery()));
    }

    /// <summary>
    /// Resolves the validator registered for the command type from the host and runs it;
    /// ValidateAsync returns the result with all errors instead of throwing.
    /// </summary>
    private static Task<ValidationResult> Validate<T>(DocumentHost host, T command) =>
        host.Use<IValidator<T>, ValidationResult>(v => v.ValidateAsync(command));
}
