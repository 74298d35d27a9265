/*
 * Drives the dossier commands, queries, validators and notification handlers through a
 * DossierHost. Every test except one uses the host's in-memory store; the deletion test uses the
 * fixture's PostgreSQL database. Each test starts its own host with the roles it needs, adds users
 * and dossiers, and uses SignIn to switch the caller whose claims the handlers read. Results are
 * checked in the query responses, or by reading entities and pending notifications back through
 * the repositories. Pending notifications are run by hand: the test resolves the message handler
 * for one notification, calls HandlePublish, then inspects host.Notifications. GlobalAdmins and
 * Statuses on the host are collections the tests change to steer the handlers.
 */
using FluentValidation;
using Brateria.Core.Abstractions;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.Dossier.Query;
using Brateria.Dossiers.Contracts.V1.Inventory.Command;
using Brateria.Dossiers.Contracts.V1.Inventory.Dto;
using Brateria.Dossiers.Contracts.V1.Inventory.Enums;
using Brateria.Dossiers.Contracts.V1.Inventory.Query;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Settings.Contracts.V1.Constants;
using Brateria.Tests.Dossiers.Persistence;

namespace Brateria.Tests.Dossiers.Dossier;

/// <summary>
/// The dossier jobs through their handlers: create, list and view, edit, assign, remove and delete,
/// throughput and management information, and the pending notifications they leave.
/// </summary>
public sealed class DossierJobTests(PostgresServer database) : IClassFixture<PostgresServer>
{
    /// <summary>
    /// The role claim passed to the host for tests that need a tenant administrator signed in.
    /// </summary>
    private const string Administrator = "IsTenantAdministrator";
    /// <summary>
    /// Worked out in UTC on each use, so it matches the dates the handlers set.
    /// </summary>
    private static DateOnly Today => DateOnly.FromDateTime(DateTime.UtcNow);

    [Fact]
    public async Task Create_stores_the_dossier_as_new_with_a_deadline_check()
    {
        using var host = await DossierHost.StartAsync();

        // The deadline is 20 days out, after today as the create validator requires.
        var dossierId = await host.CreateDossierAsync("Wob verzoek", Today.AddDays(20));

        var dossier = await host.GetDossierAsync(dossierId);
        Assert.Equal("Wob verzoek", dossier.Name);
        Assert.Equal(host.UserId, dossier.CreatedByUserId);
        Assert.Equal(SystemSettingsConstants.DossierUserStatusNew, dossier.UserStatusKey);
        Assert.False(dossier.IsRemoved);
        // Creating a dossier queues a DeadlineExpired check for it.
        var pending = await host.Use<IPendingNotificationRepository, PendingNotification?>(r => r.GetPendingNotificationForDossierAndType(dossierId, NotificationType.DeadlineExpired));
        Assert.NotNull(pending);
        // The pending notification stores the tenant's external Guid, not the int TenantId the
        // entities use.
        Assert.Equal(host.TenantExternalId, pending.TenantId);
    }

    [Fact]
    public async Task Create_refuses_a_deadline_that_is_not_after_today_and_a_short_name()
    {
        using var host = await DossierHost.StartAsync();

        // The validator is resolved and run on its own, with no handler; the name "ab" and a
        // deadline of today are both meant to fail.
        var result = await host.Use<IValidator<CreateDossierCommand>, FluentValidation.Results.ValidationResult>(v => v.ValidateAsync(new CreateDossierCommand
        {
            Dossier = new CreateDossierRequestDto { DossierName = "ab", ApplicantName = "Aanvrager", Deadline = Today }
        }));

        // The error names are sorted so their order does not matter; they carry the Dossier prefix
        // because the rules apply to the nested request object.
        Assert.Equal(["Dossier.Deadline", "Dossier.DossierName"], result.Errors.Select(e => e.PropertyName).Order());
    }

    [Fact]
    public async Task View_by_id_list_and_owner_show_the_dossier_to_its_tenant()
    {
        using var host = await DossierHost.StartAsync(Administrator);
        var dossierId = await host.CreateDossierAsync("Dossier een");

        var byId = await host.Send(new GetDossierByIdQuery { DossierId = dossierId });
        var all = await host.Send(new GetAllDossiersQuery { PageSize = 10 });
        // Turns the internal user id into the user's external id.
        var owner = await host.Send(new GetDossierOwnerCommand { CreatedByUserId = host.UserId });

        Assert.Equal("Dossier een", byId.DossierName);
        Assert.Equal(host.UserExternalId, byId.CreatedByExternalId);
        Assert.Equal(host.TenantExternalId, byId.ExternalTenantId);
        Assert.Equal(dossierId, Assert.Single(all.Dossiers!).Id);
        // A Total of 1 also shows that each host starts with an empty store.
        Assert.Equal(1, all.Total);
        Assert.Equal(host.UserExternalId, owner.ExternalUserId);
    }

    [Fact]
    public async Task A_handler_sees_only_the_dossiers_assigned_to_them_and_is_told_of_the_assignment()
    {
        using var host = await DossierHost.StartAsync(Administrator);
        var colleague = Guid.NewGuid();
        // The colleague has to exist as a user in the tenant before they can be assigned.
        await host.AddUserAsync(colleague);
        var assigned = await host.CreateDossierAsync("Toegewezen");
        // This second dossier is not assigned, so the colleague's list must leave it out.
        await host.CreateDossierAsync("Niet toegewezen");

        await host.Send(new AssignUsersToDossierCommand
        {
            Dossier = new AssignUsersToDossierRequestDto { DossierId = assigned, UserExternalIds = [colleague] }
        });
        // From here on, each send runs as the colleague with only the handler role.
        host.SignIn(colleague, "IsTenantHandler");
        var seen = await host.Send(new GetAllDossiersQuery { PageSize = 10 });

        Assert.Equal(assigned, Assert.Single(seen.Dossiers!).Id);
        var pending = await host.Use<IPendingNotificationRepository, List<PendingNotification>>(r => r.GetPendingNotifications(null));
        // Assigning leaves exactly one AddedToDossier notification, naming the added user and the
        // dossier.
        var added = Assert.Single(pending, p => p.Type == NotificationType.AddedToDossier);
        Assert.Equal([colleague], added.UserIds);
        Assert.Equal(assigned, added.DossierId);

        // The queue hands it to its message handler, which tells the added user and drops it.
        await host.Use<IMessageHandlerFactory<PendingNotification>>(f => f.Resolve(added).HandlePublish());
        // Handling it sends exactly one notice, to the colleague.
        Assert.Equal(colleague, Assert.Single(host.Notifications).UserId);
        // Once handled, the AddedToDossier notification is gone from the pending list.
        Assert.DoesNotContain(await host.Use<IPendingNotificationRepository, List<PendingNotification>>(r => r.GetPendingNotifications(null)), p => p.Type == NotificationType.AddedToDossier);
    }

    [Fact]
    public async Task A_handler_views_a_dossier_only_when_assigned_and_global_administrators_are_left_out_of_its_users()
    {
        using var host = await DossierHost.StartAsync(Administrator);
        var colleague = Guid.NewGuid();
        var globalAdmin = Guid.NewGuid();
        var outsider = Guid.NewGuid();
        foreach (var user in new[] { colleague, globalAdmin, outsider })
            await host.AddUserAsync(user);
        // Marks this user as a global administrator for the host; they are still assigned below.
        host.GlobalAdmins.Add(globalAdmin);
        var dossierId = await host.CreateDossierAsync();
        await host.Send(new AssignUsersToDossierCommand { Dossier = new AssignUsersToDossierRequestDto { DossierId = dossierId, UserExternalIds = [colleague, globalAdmin] } });

        host.SignIn(colleague, "IsTenantHandler");
        var seen = await host.Send(new GetDossierByIdQuery { DossierId = dossierId });
        host.SignIn(outsider, "IsTenantHandler");
        // The outsider is not assigned, and the query returns null for them rather than throwing.
        var hidden = await host.Send(new GetDossierByIdQuery { DossierId = dossierId });

        // Only the colleague is listed, though the global administrator is assigned too.
        Assert.Equal(colleague, Assert.Single(seen.AssignedUsers!).ExternalId);
        Assert.Null(hidden);
    }

    [Fact]
    public async Task Edits_change_name_applicant_deadline_and_deduplication()
    {
        using var host = await DossierHost.StartAsync();
        var dossierId = await host.CreateDossierAsync();

        await host.Send(new UpdateDossierNameCommand { Dossier = new UpdateDossierNameRequestDto { DossierId = dossierId, DossierName = "Nieuwe naam" } });
        await host.Send(new UpdateApplicantNameCommand { Dossier = new UpdateApplicantNameRequestDto { DossierId = dossierId, ApplicantName = "Andere aanvrager" } });
        await host.Send(new UpdateDeadlineCommand { Dossier = new UpdateDeadlineRequestDto { DossierId = dossierId, Deadline = Today.AddDays(60) } });
        // This command carries the tenant's external id along with the dossier id.
        await host.Send(new UpdateDossierDeduplicateCommand { Dossier = new UpdateDossierDeduplicateRequestDto { DossierId = dossierId, VirtualTenantId = host.TenantExternalId, Deduplicate = true } });

        var dossier = await host.GetDossierAsync(dossierId);
        Assert.True(dossier.Deduplicate);
        Assert.Equal("Nieuwe naam", dossier.Name);
        Assert.Equal("Andere aanvrager", dossier.ApplicantName);
        Assert.Equal(Today.AddDays(60), dossier.Deadline);
    }

    [Fact]
    public async Task The_inventory_columns_are_saved_and_read_back_and_another_tenants_dossier_is_refused()
    {
        using var host = await DossierHost.StartAsync();
        var dossierId = await host.CreateDossierAsync();
        // The second tenant's dossier is made straight through the repository, without the create
        // handler or its deadline check.
        var otherTenant = await host.Use<ITenantRepository, int>(r => r.CreateTenantAsync(new Tenant { ExternalId = Guid.NewGuid() }));
        var foreign = await host.Use<IDossierRepository, int>(r => r.CreateDossierAsync(new Brateria.Dossiers.Domain.Entities.Dossier
        {
            Id = 0, Name = "Ander dossier", ApplicantName = "Aanvrager", TenantId = otherTenant, CreatedByUserId = host.UserId,
            CreatedAt = DateTime.UtcNow, Deadline = Today.AddDays(30), UserStatusKey = Guid.NewGuid(), IsRemoved = false, ProjectId = 2, WorkflowId = 1, AccountId = 3
        }));
        // Column "A" maps the original file name to the header "Bestand".
        var columns = new Dictionary<string, InventoryListColumnDefDto> { ["A"] = new() { PropertyName = InventoryListField.OriginalFileName, HeaderName = "Bestand" } };

        await host.Send(new SaveInventoryConfigCommand { DossierId = dossierId, ColumnMap = columns });

        Assert.Equal("Bestand", (await host.Send(new GetInventoryConfigQuery { DossierId = dossierId })).ColumnMap["A"].HeaderName);
        // A dossier of another tenant is refused with UnauthorizedAccessException on saving the
        // columns and on reading them.
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => host.Send(new SaveInventoryConfigCommand { DossierId = foreign, ColumnMap = columns }));
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => host.Send(new GetInventoryConfigQuery { DossierId = foreign }));
    }

    [Fact]
    public async Task A_status_change_closes_the_open_row_and_completing_stops_the_throughput()
    {
        using var host = await DossierHost.StartAsync(Administrator);
        var dossierId = await host.CreateDossierAsync();

        // The comment given with the first change is the one kept as the throughput comment.
        await host.Send(new UpdateUserStatusCommand { Dossier = new UpdateUserStatusRequestDto { DossierId = dossierId, UserStatusKey = DossierHost.InProgress, Comment = "gestart" } });
        await host.Send(new UpdateUserStatusCommand { Dossier = new UpdateUserStatusRequestDto { DossierId = dossierId, UserStatusKey = SystemSettingsConstants.DossierUserStatusCompleted } });

        // The history holds the Nieuw row from creation plus one row per change; each row keeps
        // the status text as it was at that moment.
        var rows = (await host.GetDossierAsync(dossierId)).StatusHistory.OrderBy(h => h.StartDateUtc).ToList();
        Assert.Equal(["Nieuw", "In behandeling", "Afgerond"], rows.Select(r => r.StatusValueSnapshot));
        // Completing closes every row, the last one included.
        Assert.All(rows, r => Assert.NotNull(r.EndDateUtc));
        var view = await host.Send(new GetDossierByIdQuery { DossierId = dossierId });
        Assert.Equal(SystemSettingsConstants.DossierUserStatusCompleted, view.UserStatusKey);
        Assert.NotNull(view.ThroughputStoppedAtUtc);
        Assert.Equal("gestart", view.ThroughputComment);

        var throughput = await host.Send(new GetDossierThroughputDetailsQuery { PageSize = 10 });
        var details = Assert.Single(throughput.Dossiers!);
        Assert.Equal("Afgerond", details.CurrentStatus);
        // Three rows: Nieuw, In behandeling and Afgerond.
        Assert.Equal(3, details.StatusRows!.Count());
        Assert.NotNull(details.EndedAtUtc);
    }

    [Fact]
    public async Task A_status_with_an_end_date_leaves_one_state_check_however_often_it_is_set()
    {
        using var host = await DossierHost.StartAsync();
        var dossierId = await host.CreateDossierAsync();

        // The same status is set twice, with end dates 3 and then 5 days out.
        foreach (var days in new[] { 3, 5 })
            await host.Send(new UpdateUserStatusCommand { Dossier = new UpdateUserStatusRequestDto { DossierId = dossierId, UserStatusKey = DossierHost.InProgress, UserStatusEndDate = Today.AddDays(days) } });

        var dossier = await host.GetDossierAsync(dossierId);
        // The later end date replaces the earlier one.
        Assert.Equal(Today.AddDays(5), dossier.UserStatusEndDate);
        // Two rows, Nieuw and In behandeling: setting the same status again does not add a row.
        Assert.Equal(2, dossier.StatusHistory.Count);
        var pending = await host.Use<IPendingNotificationRepository, List<PendingNotification>>(r => r.GetPendingNotifications(null));
        // Only one StateExpired check remains after both updates.
        Assert.Single(pending, p => p.Type == NotificationType.StateExpired);
    }

    [Fact]
    public async Task Status_and_deadline_validators_refuse_past_dates_and_unknown_dossiers()
    {
        using var host = await DossierHost.StartAsync();
        var dossierId = await host.CreateDossierAsync();

        // An end date of yesterday is expected to fail.
        var pastEnd = await host.Use<IValidator<UpdateUserStatusRequestDto>, FluentValidation.Results.ValidationResult>(v =>
            v.ValidateAsync(new UpdateUserStatusRequestDto { DossierId = dossierId, UserStatusKey = DossierHost.InProgress, UserStatusEndDate = Today.AddDays(-1) }));
        // An end date of today passes, unlike a deadline of today.
        var todayEnd = await host.Use<IValidator<UpdateUserStatusRequestDto>, FluentValidation.Results.ValidationResult>(v =>
            v.ValidateAsync(new UpdateUserStatusRequestDto { DossierId = dossierId, UserStatusKey = DossierHost.InProgress, UserStatusEndDate = Today }));
        // The id is 100 above the only dossier in this fresh store, so no dossier has it.
        var unknown = await host.Use<IValidator<UpdateDeadlineRequestDto>, FluentValidation.Results.ValidationResult>(v =>
            v.ValidateAsync(new UpdateDeadlineRequestDto { DossierId = dossierId + 100, Deadline = Today.AddDays(1) }));
        var deadlineToday = await host.Use<IValidator<UpdateDeadlineRequestDto>, FluentValidation.Results.ValidationResult>(v =>
            v.ValidateAsync(new UpdateDeadlineRequestDto { DossierId = dossierId, Deadline = Today }));

        Assert.False(pastEnd.IsValid);
        Assert.True(todayEnd.IsValid);
        Assert.False(unknown.IsValid);
        // A deadline of today fails on Deadline alone, with no prefix because this validator
        // checks the request object itself.
        Assert.Equal("Deadline", Assert.Single(deadlineToday.Errors).PropertyName);
    }

    [Fact]
    public async Task Mark_removed_sets_the_retention_date_and_the_deletion_removes_the_dossier_and_keeps_its_stats()
    {
        // The deletion's bulk deletes need the relational store.
        using var host = await DossierHost.StartOnAsync(database.ConnectionString, Administrator);
        // The deletion service below runs bulk deletes, which is why this test uses PostgreSQL.
        var dossierId = await host.CreateDossierAsync("Weg ermee");

        await host.Send(new MarkAsRemovedCommand { Dossier = new MarkAsRemovedRequestDto { DossierId = dossierId, VirtualTenantId = host.TenantExternalId, IsRemoved = true } });

        var removed = await host.GetDossierAsync(dossierId);
        Assert.True(removed.IsRemoved);
        Assert.Equal(host.UserId, removed.RemovedByUserId);
        // The test expects the planned removal date to be 42 days after today.
        Assert.Equal(Today.AddDays(42), removed.PlannedRemovalDate);
        // Marking the dossier removed adds a last history row, Verwijderd.
        Assert.Equal("Verwijderd", removed.StatusHistory.OrderBy(h => h.StartDateUtc).Last().StatusValueSnapshot);

        // Deletes the dossier at once, without waiting for its planned removal date.
        await host.Use<IDossierDeletionService>(s => s.Delete(dossierId));

        Assert.False(await host.Use<IDossierRepository, bool>(r => r.DossierExistsAsync(host.TenantExternalId, dossierId)));
        // The dossier's stats row outlives the dossier.
        Assert.True(await host.Use<IDossierStatsRepository, bool>(r => r.Exists(dossierId)));
    }

    [Fact]
    public async Task A_deletion_that_fails_on_the_way_is_reported_and_the_dossier_stays()
    {
        using var host = await DossierHost.StartAsync(Administrator);
        var dossierId = await host.CreateDossierAsync("Blijft staan");
        // The settings no longer know the dossier's status, so the removed status cannot be recorded.
        host.Statuses.Clear();

        // The deletion stops with InvalidOperationException when the dossier's status is not in
        // the settings.
        await Assert.ThrowsAsync<InvalidOperationException>(() => host.Use<IDossierDeletionService>(s => s.Delete(dossierId)));

        // The dossier is still there after the failed deletion.
        Assert.True(await host.Use<IDossierRepository, bool>(r => r.DossierExistsAsync(host.TenantExternalId, dossierId)));
    }

    [Fact]
    public async Task Management_information_is_for_administrators_and_coordinators_only()
    {
        using var host = await DossierHost.StartAsync("IsTenantHandler");
        await host.CreateDossierAsync();

        // A tenant handler is refused management information.
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => host.Send(new GetDossierManagementInformationDetailsQuery { PageSize = 10 }));

        // The same user signs in again with only the coordinator role.
        host.SignIn(host.UserExternalId, "IsTenantCoordinator");
        var result = await host.Send(new GetDossierManagementInformationDetailsQuery { PageSize = 10 });
        var dossier = Assert.Single(result.Dossiers!);
        Assert.Equal("Nieuw", dossier.CurrentStatus);
        // Nothing is stored for it yet, so today's live figures stand in.
        Assert.Equal(Today, Assert.Single(dossier.Snapshots!).Date);
    }

    [Fact]
    public async Task The_deadline_check_tells_creator_and_assignees_once_each_when_the_deadline_has_come()
    {
        using var host = await DossierHost.StartAsync(Administrator);
        var colleague = Guid.NewGuid();
        await host.AddUserAsync(colleague);
        var dossierId = await host.CreateDossierAsync("Bijna te laat", Today.AddDays(10));
        await host.Send(new AssignUsersToDossierCommand { Dossier = new AssignUsersToDossierRequestDto { DossierId = dossierId, UserExternalIds = [colleague] } });
        // Reads back the DeadlineExpired check that was queued when the dossier was created.
        var check = await host.Use<IPendingNotificationRepository, PendingNotification?>(r => r.GetPendingNotificationForDossierAndType(dossierId, NotificationType.DeadlineExpired));

        // Before the deadline nothing is sent, but the check is marked as done.
        await host.Use<IMessageHandlerFactory<PendingNotification>>(f => f.Resolve(check!).HandlePublish());
        // The deadline is ten days out, so nothing is sent yet.
        Assert.Empty(host.Notifications);

        // Moving the deadline to today makes the check send when it runs again.
        await host.Send(new UpdateDeadlineCommand { Dossier = new UpdateDeadlineRequestDto { DossierId = dossierId, Deadline = Today } });
        await host.Use<IMessageHandlerFactory<PendingNotification>>(f => f.Resolve(check!).HandlePublish());

        // The creator and the colleague each get one notice; both lists are sorted, since the
        // sending order is not fixed.
        Assert.Equal(new[] { host.UserExternalId, colleague }.Order(), host.Notifications.Select(n => n.UserId).Order());
        Assert.All(host.Notifications, n => Assert.Contains("verstrijkt op", n.Message));
        // Checked today, so it waits until tomorrow.
        Assert.DoesNotContain(await host.Use<IPendingNotificationRepository, List<PendingNotification>>(r => r.GetPendingNotifications(null)), p => p.Id == check!.Id);
    }
}
