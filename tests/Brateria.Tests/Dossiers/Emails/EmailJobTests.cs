/*
 * Stores e-mails with one `CreateEmailCommand` per document and reads them back with
 * `GetEmailsQuery`. The tests cover clustering through reply headers, `HasResponse`, thread-index
 * prefixes, CC splitting, the end-point view, deleting a reply through the repository, leaving
 * deduplicated documents out and refusing another tenant's dossier. `Mail` builds each request
 * with a fixed sender, recipient and subject, varying only the document, dossier, message id,
 * reply-to and CC.
 */
using Brateria.Dossiers.Contracts.V1.Emails.Command;
using Brateria.Dossiers.Contracts.V1.Emails.Dto;
using Brateria.Dossiers.Contracts.V1.Emails.Query;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Tests.Dossiers.Document;

namespace Brateria.Tests.Dossiers.EmailClusters;

/// <summary>
/// Job Q with G's e-mail step: the processing callback stores the e-mails of unpacked documents,
/// the e-mail page lists the cluster; then which documents get no e-mail.
/// </summary>
public sealed class EmailJobTests
{
    [Fact]
    public async Task A_mail_and_its_reply_form_a_cluster_listed_in_reply_order()
    {
        var (host, dossierId) = await DocumentHost.StartAsync();
        using var _ = host;
        var question = await host.AddDocumentAsync(dossierId, "vraag.msg");
        var answer = await host.AddDocumentAsync(dossierId, "antwoord.msg");

        // The CC value is one pipe-separated string, which the read side is expected to split into
        // two entries.
        await host.Send(new CreateEmailCommand { Email = Mail(question.Id, dossierId, "<vraag@gemeente.nl>", null, "jan@gemeente.nl|piet@gemeente.nl") });
        // The answer's `InReplyTo` equals the question's `MessageId`, which is what links the two
        // into one cluster.
        await host.Send(new CreateEmailCommand { Email = Mail(answer.Id, dossierId, "<antwoord@gemeente.nl>", "<vraag@gemeente.nl>", null) });

        // The cluster lists the question before its answer, with only the question marked as
        // having a response.
        var cluster = (await host.Send(new GetEmailsQuery { DossierId = dossierId })).ToList();
        // `OnlyGetEndPoints` keeps only mails without a reply, so just the answer remains.
        var endPoints = await host.Send(new GetEmailsQuery { DossierId = dossierId, OnlyGetEndPoints = true });

        Assert.Equal([question.Id, answer.Id], cluster.Select(e => e.DocumentId));
        Assert.True(cluster[0].HasResponse);
        Assert.False(cluster[1].HasResponse);
        // The reply's thread index is its parent's with a part added.
        var parentIndex = Convert.FromBase64String(cluster[0].ThreadIndex!);
        // Only the reply's first bytes, as many as the parent index has, are compared, so the
        // reply's extra part is ignored.
        Assert.Equal(parentIndex, Convert.FromBase64String(cluster[1].ThreadIndex!).Take(parentIndex.Length));
        Assert.Equal(["jan@gemeente.nl", "piet@gemeente.nl"], cluster[0].CC);
        Assert.Equal(answer.Id, Assert.Single(endPoints).DocumentId);
        // Storing a clustered mail also sets `HasEmailCluster` on the question's document.
        Assert.True((await host.GetDocumentAsync(question.Id))!.HasEmailCluster);
    }

    [Fact]
    public async Task Deleting_the_only_reply_leaves_the_mail_without_a_response()
    {
        var (host, dossierId) = await DocumentHost.StartAsync();
        using var _ = host;
        var question = await host.AddDocumentAsync(dossierId, "vraag.msg");
        var answer = await host.AddDocumentAsync(dossierId, "antwoord.msg");
        await host.Send(new CreateEmailCommand { Email = Mail(question.Id, dossierId, "<vraag@gemeente.nl>", null, null) });
        await host.Send(new CreateEmailCommand { Email = Mail(answer.Id, dossierId, "<antwoord@gemeente.nl>", "<vraag@gemeente.nl>", null) });

        await host.Use<IEmailRepository, bool>(async r =>
        {
            // The reply is removed through the repository, not a command. After that the question
            // is the single remaining mail and must report no response.
            await r.DeleteEmails([answer.Id], dossierId);
            return true;
        });

        Assert.False(Assert.Single(await host.Send(new GetEmailsQuery { DossierId = dossierId })).HasResponse);
    }

    [Fact]
    public async Task A_deduplicated_document_gets_no_email()
    {
        var (host, dossierId) = await DocumentHost.StartAsync();
        using var _ = host;
        // The flag is set before the document is stored, so the command below sees a deduplicated
        // document.
        var duplicate = await host.AddDocumentAsync(dossierId, "kopie.msg", change: d => d.IsRemovedWithDeduplication = true);

        await host.Send(new CreateEmailCommand { Email = Mail(duplicate.Id, dossierId, "<kopie@gemeente.nl>", null, null) });

        // No mail is listed and the document's `HasEmailCluster` stays false.
        Assert.Empty(await host.Send(new GetEmailsQuery { DossierId = dossierId }));
        Assert.False((await host.GetDocumentAsync(duplicate.Id))!.HasEmailCluster);
    }

    [Fact]
    public async Task The_mails_of_another_tenants_dossier_are_refused()
    {
        var (host, _) = await DocumentHost.StartAsync();
        using var __ = host;
        // The other tenant and its dossier are created straight through the repositories. The
        // document and mail commands for that dossier are expected to go through, while reading
        // its mails must throw `UnauthorizedAccessException`.
        var otherTenant = await host.Use<ITenantRepository, int>(r => r.CreateTenantAsync(new Tenant { ExternalId = Guid.NewGuid() }));
        var foreign = await host.Use<IDossierRepository, int>(r => r.CreateDossierAsync(new Brateria.Dossiers.Domain.Entities.Dossier
        {
            Id = 0, Name = "Ander dossier", ApplicantName = "Aanvrager", TenantId = otherTenant, CreatedByUserId = host.UserId,
            CreatedAt = DateTime.UtcNow, Deadline = DateOnly.FromDateTime(DateTime.UtcNow).AddDays(30), UserStatusKey = Guid.NewGuid(),
            IsRemoved = false, ProjectId = 2, WorkflowId = 1, AccountId = 3
        }));
        var mail = await host.AddDocumentAsync(foreign, "vraag.msg");
        await host.Send(new CreateEmailCommand { Email = Mail(mail.Id, foreign, "<vraag@gemeente.nl>", null, null) });

        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => host.Send(new GetEmailsQuery { DossierId = foreign }));
    }

    /// <summary>
    /// Builds a mail request where only the linking fields vary; pass null for no reply or no CC.
    /// </summary>
    private static CreateEmailRequestDto Mail(Guid documentId, int dossierId, string messageId, string? inReplyTo, string? cc) => new()
    {
        DocumentId = documentId, DossierId = dossierId, MessageId = messageId, InReplyTo = inReplyTo, CC = cc,
        From = "jan@gemeente.nl", To = "burger@example.org", Subject = "Wob-verzoek", TimeStamp = DateTime.UtcNow
    };
}
