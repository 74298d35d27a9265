/*
 * Checks that groups are created once per external id, that assigning a list to a dossier replaces
 * the previous assignment, and that deleting a group removes it from the dossier's list.
 * Everything runs through MediatR commands and queries on one host.
 */
using Brateria.Dossiers.Contracts.V1.Group.Command;
using Brateria.Dossiers.Contracts.V1.Group.Dto;
using Brateria.Dossiers.Contracts.V1.Group.Query;
using Brateria.Tests.Dossiers.Document;

namespace Brateria.Tests.Dossiers.Groups;

/// <summary>
/// Groups on the dossier side (jobs D and Y): created once per external id, assigned to a dossier
/// (the new list replaces the old), listed and deleted.
/// </summary>
public sealed class GroupJobTests
{
    [Fact]
    public async Task Groups_are_created_once_assigned_replaced_listed_and_deleted()
    {
        var (host, dossierId) = await DocumentHost.StartAsync();
        using var _ = host;
        var juristen = Guid.NewGuid();
        var archief = Guid.NewGuid();

        var first = await host.Send(new CreateGroupCommand { Group = new CreateGroupRequestDto { ExternalGroupId = juristen } });
        // Creating the same external id again must return the id of the group already made.
        var again = await host.Send(new CreateGroupCommand { Group = new CreateGroupRequestDto { ExternalGroupId = juristen } });
        await host.Send(new CreateGroupCommand { Group = new CreateGroupRequestDto { ExternalGroupId = archief } });

        await host.Send(new AssignGroupsToDossierCommand { Dossier = new AssignGroupsToDossierRequestDto { DossierId = dossierId, GroupExternalIds = [juristen, archief] } });
        var both = await host.Send(new GetAllGroupsForDossierQuery { DossierId = dossierId });
        // Assigning only `archief` replaces the earlier pair, so the dossier is left with that one
        // group.
        await host.Send(new AssignGroupsToDossierCommand { Dossier = new AssignGroupsToDossierRequestDto { DossierId = dossierId, GroupExternalIds = [archief] } });
        var replaced = await host.Send(new GetAllGroupsForDossierQuery { DossierId = dossierId });
        // Deleting by external id also drops the group from the dossier, leaving the list empty.
        await host.Send(new DeleteGroupCommand { Group = new DeleteGroupRequestDto { ExternalGroupId = archief } });
        var afterDelete = await host.Send(new GetAllGroupsForDossierQuery { DossierId = dossierId });

        Assert.Equal(first.GroupId, again.GroupId);
        // Both sides are sorted because the order of the listed groups is not part of the
        // contract.
        Assert.Equal(new[] { juristen, archief }.Order(), both.Select(g => g.ExternalId).Order());
        Assert.Equal(archief, Assert.Single(replaced).ExternalId);
        Assert.Empty(afterDelete);
    }
}
