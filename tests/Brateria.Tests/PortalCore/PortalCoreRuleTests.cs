/*
 * Unit tests of portal rules that need no running services: document state mapping, e-mail reply
 * levels and clusters, claim mapping, notification markup, deadline status, the default inventory
 * columns and client address lookup. Only the e-mail cluster test goes through a service. It feeds
 * EmailService canned rows through FakeDownstreamApiHandler and checks the view models it builds.
 */
using System.Security.Claims;
using Brateria.DossierManager.Portal.Core.Authentication;
using Brateria.DossierManager.Portal.Core.Common;
using Brateria.DossierManager.Portal.Core.Documents.Creators;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.DossierManager.Portal.Core.EmailCluster.Creators;
using Brateria.DossierManager.Portal.Core.EmailCluster.Services;
using Brateria.DossierManager.Portal.Core.Formatters;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using Brateria.Dossiers.Contracts.V1.Emails.Dto;
using Brateria.Dossiers.Contracts.V1.Inventory.Enums;
using Microsoft.AspNetCore.Http;
using PortalDocumentState = Brateria.DossierManager.Portal.Core.Documents.ViewModels.DocumentState;
using ServiceDocumentState = Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState;

namespace Brateria.Tests.PortalCore;

/// <summary>
/// Rules of the portal core: state mapping, e-mail threads, notification markup, deadlines,
/// the default inventory columns and the client address.
/// </summary>
public sealed class PortalCoreRuleTests
{
    [Fact]
    public async Task Document_state_maps_both_ways_and_the_portal_only_removed_state_does_not_go_back()
    {
        var creator = new DocumentStateCreator();

        Assert.Equal(PortalDocumentState.Locked, await creator.CreateAsync(ServiceDocumentState.Locked));
        Assert.Equal(ServiceDocumentState.ImportPending, await creator.CreateAsync(PortalDocumentState.ImportPending));
        // Removed exists only on the portal side, so mapping it back has no service state to go to
        // and throws.
        await Assert.ThrowsAsync<NotSupportedException>(async () => await creator.CreateAsync(PortalDocumentState.Removed));
    }

    [Theory]
    [InlineData(null, 0)]
    [InlineData(21, 0)]
    [InlineData(22, 1)]
    [InlineData(26, 1)]
    [InlineData(32, 3)]
    public void Reply_level_follows_the_thread_index_length(int? bytes, int level)
    {
        // The lengths pinned here fit one level at 22 bytes and one more per further 5 bytes. 32 =
        // 22 + 2 × 5 gives 3, 26 is not a full extra block and stays at 1, and a missing index
        // gives 0.
        string? threadIndex = bytes is null ? null : Convert.ToBase64String(new byte[bytes.Value]);

        Assert.Equal(level, EmailViewModelCreator.GetReplyLevel(threadIndex));
    }

    [Fact]
    public async Task Email_cluster_collapses_copies_of_one_message_and_nests_replies_under_their_parent()
    {
        var api = new FakeDownstreamApiHandler();
        // One endpoint answers with all rows. m1 appears twice, m2 replies to m1 and is marked
        // removed, and m3 replies to a message that is not in the list.
        api.Answer("api/dossiers/v1/email/getEmails", new List<GetEmailResponseDto>
        {
            new() { MessageId = "m1", State = ServiceDocumentState.New },
            new() { MessageId = "m2", InReplyTo = "m1", State = ServiceDocumentState.New, IsRemoved = true },
            new() { MessageId = "m1", State = ServiceDocumentState.New },
            new() { MessageId = "m3", InReplyTo = "elsewhere", State = ServiceDocumentState.New }
        });
        var service = new EmailService(api, new EmailViewModelCreator(new DocumentStateCreator()));

        var emails = (await service.GetEmailCluster(4, null, false, true, false)).ToList();

        // The repeated m1 collapses into one entry, and m2 follows directly after its parent.
        Assert.Equal(["m1", "m2", "m3"], emails.Select(e => e.Id));
        Assert.Equal([2, 1, 1], emails.Select(e => e.DuplicateCount));
        // m2 sits one level below m1. m3, whose parent is absent, stays at the top level like m1.
        Assert.Equal([1, 2, 1], emails.Select(e => e.Level));
        // A removed e-mail shows as Removed and keeps the state it had in the service as
        // OriginalState.
        Assert.Equal((PortalDocumentState.Removed, PortalDocumentState.New), (emails[1].State, emails[1].OriginalState));
    }

    [Fact]
    public void Groups_are_copied_from_each_of_several_mapped_claim_types()
    {
        var settings = new AuthenticationSettings
        {
            ClaimsMapping = new Dictionary<string, string> { ["Groups"] = "groups;roles" }
        };
        // The mapped value lists claim types separated by semicolons, and the values of each
        // listed type end up under Groups in the listed order.
        var principal = new ClaimsPrincipal(new ClaimsIdentity([new Claim("groups", "g1"), new Claim("roles", "g2")]));

        Assert.Equal(["g1", "g2"], settings.TryMapClaims(principal).Select(c => c.Value));
    }

    [Fact]
    public void Notification_tokens_become_links_and_emphasis_and_other_text_is_encoded()
    {
        var markup = MessageFormatter.NotificationToMarkupMessage("<b>#b{Wob} in #d{42}, niet #d{4x}");

        // Raw text is HTML-encoded, #b{...} becomes strong text and #d{n} becomes a mention link
        // to that dossier's documents. #d{4x} is not a number and is left as written.
        Assert.Equal(
            "&lt;b&gt;<strong>Wob</strong> in <a class=\"mention\" href=\"/dossier/42/documents\">#42</a>, niet #d{4x}",
            markup.Value);
    }

    /// <summary>
    /// A deadline in the past is expired, 14 days left is still near expiry and 15 days is within
    /// term.
    /// </summary>
    [Theory]
    [InlineData(-1, DeadlineStatus.Expired)]
    [InlineData(14, DeadlineStatus.NearExpiry)]
    [InlineData(15, DeadlineStatus.WithinTerm)]
    public void Dossier_deadline_status_follows_the_days_left(int daysLeft, DeadlineStatus status)
    {
        var dossier = new DossierViewModel
        {
            Id = 1,
            ExternalTenantId = Guid.NewGuid(),
            CreatedByExternalId = Guid.NewGuid(),
            DossierName = "Wob",
            ApplicantName = "J. Jansen",
            Deadline = DateOnly.FromDateTime(DateTime.UtcNow).AddDays(daysLeft),
            CreatedByUserId = 1,
            CreatedAt = DateTime.UtcNow,
            UserStatus = null!
        };

        Assert.Equal(status, dossier.DeadlineStatus);
    }

    [Fact]
    public void Default_inventory_columns_run_from_A_and_name_every_field_once()
    {
        var map = InventoryDefaults.ToDtoMap();

        Assert.Equal(InventoryListField.Index, map["A"].PropertyName);
        Assert.Equal(InventoryListField.Subsets, map["T"].PropertyName);
        // Comparing both sorted lists proves that each InventoryListField value maps to exactly
        // one column, because a missing or repeated field would make the sequences differ.
        Assert.Equal(Enum.GetValues<InventoryListField>().OrderBy(f => f), map.Values.Select(c => c.PropertyName).OrderBy(f => f));
    }

    [Fact]
    public void Client_address_prefers_the_forwarded_chain_then_the_real_ip_header()
    {
        // Headers are added on top of each other, so each step adds a higher-priority source while
        // the lower ones stay set.
        var context = new DefaultHttpContext();
        context.Connection.RemoteIpAddress = System.Net.IPAddress.Parse("10.1.2.3");
        Assert.Equal("10.1.2.3", context.GetClientIpAddress());

        context.Request.Headers["X-Real-IP"] = "192.0.2.7";
        Assert.Equal("192.0.2.7", context.GetClientIpAddress());

        context.Request.Headers["X-Forwarded-For"] = "198.51.100.1, 192.0.2.7";
        // The forwarded header is returned whole, with every hop, not reduced to its first
        // address.
        Assert.Equal("198.51.100.1, 192.0.2.7", context.GetClientIpAddress());
    }
}
