/*
 * Sends the dossier manager's group and user commands through MediatR over the DossierManager
 * assembly, with each command they pass on to the Users, Dossiers and Files modules answered by a
 * recording handler. All recording handlers share one Sent instance, registered as a singleton,
 * and enqueue every request they receive into it, so the tests can check the order and content of
 * the calls. The Users handlers answer with Sent.UsersId, and the tests check that this id is what
 * the later Dossiers and Files commands carry and what the outer command returns.
 */
using System.Collections.Concurrent;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Brateria.DossierManager.Contracts.V1.User.Command;
using Brateria.DossierManager.Contracts.V1.User.Dto;
using DossierManagerAssembly = Brateria.DossierManager.Extensions.AssemblyReference;
using UsersGroup = Brateria.Users.Contracts.V1.Group;
using UsersUser = Brateria.Users.Contracts.V1.User;
using DossiersGroup = Brateria.Dossiers.Contracts.V1.Group;
using DossiersUser = Brateria.Dossiers.Contracts.V1.User;
using FilesUser = Brateria.Files.Contracts.V1.User;

namespace Brateria.Tests.DossierManager;

/// <summary>
/// The group and user commands through the orchestration module's own handlers, with the Users,
/// Dossiers and Files commands they send answered by small recording handlers.
/// </summary>
public sealed class DossierManagerUserGroupTests
{
    /// <summary>
    /// One per test: the concurrent queue keeps arrival order, and UsersId is the single id every
    /// Users handler returns, fixed when Sent is created.
    /// </summary>
    private sealed class Sent
    {
        public ConcurrentQueue<object> Requests { get; } = new();
        public Guid UsersId { get; } = Guid.NewGuid();
    }

    /// <summary>
    /// Records the Users group create and answers with Sent.UsersId, the id the Dossiers group must
    /// then carry.
    /// </summary>
    private sealed class UsersCreateGroup(Sent sent) : IRequestHandler<UsersGroup.Command.CreateGroupCommand, UsersGroup.Dto.CreateGroupResponseDto>
    {
        public Task<UsersGroup.Dto.CreateGroupResponseDto> Handle(UsersGroup.Command.CreateGroupCommand request, CancellationToken cancellationToken)
        {
            sent.Requests.Enqueue(request);
            return Task.FromResult(new UsersGroup.Dto.CreateGroupResponseDto { GroupId = sent.UsersId });
        }
    }

    /// <summary>
    /// Records the Dossiers group create and answers with the fixed id 7, so a test can tell it
    /// apart from the Users id.
    /// </summary>
    private sealed class DossiersCreateGroup(Sent sent) : IRequestHandler<DossiersGroup.Command.CreateGroupCommand, DossiersGroup.Dto.CreateGroupResponseDto>
    {
        public Task<DossiersGroup.Dto.CreateGroupResponseDto> Handle(DossiersGroup.Command.CreateGroupCommand request, CancellationToken cancellationToken)
        {
            sent.Requests.Enqueue(request);
            return Task.FromResult(new DossiersGroup.Dto.CreateGroupResponseDto { GroupId = 7 });
        }
    }

    /// <summary>
    /// The delete handlers answer with empty responses; only the recorded request is checked.
    /// </summary>
    private sealed class UsersDeleteGroup(Sent sent) : IRequestHandler<UsersGroup.Command.DeleteGroupCommand, UsersGroup.Dto.DeleteGroupResponseDto>
    {
        public Task<UsersGroup.Dto.DeleteGroupResponseDto> Handle(UsersGroup.Command.DeleteGroupCommand request, CancellationToken cancellationToken)
        {
            sent.Requests.Enqueue(request);
            return Task.FromResult(new UsersGroup.Dto.DeleteGroupResponseDto());
        }
    }

    private sealed class DossiersDeleteGroup(Sent sent) : IRequestHandler<DossiersGroup.Command.DeleteGroupCommand, DossiersGroup.Dto.DeleteGroupResponseDto>
    {
        public Task<DossiersGroup.Dto.DeleteGroupResponseDto> Handle(DossiersGroup.Command.DeleteGroupCommand request, CancellationToken cancellationToken)
        {
            sent.Requests.Enqueue(request);
            return Task.FromResult(new DossiersGroup.Dto.DeleteGroupResponseDto());
        }
    }

    /// <summary>
    /// Records the Users user create and answers with Sent.UsersId, the id the Dossiers and Files
    /// users must then carry.
    /// </summary>
    private sealed class UsersCreateUser(Sent sent) : IRequestHandler<UsersUser.Command.CreateUserCommand, UsersUser.Dto.CreateUserResponseDto>
    {
        public Task<UsersUser.Dto.CreateUserResponseDto> Handle(UsersUser.Command.CreateUserCommand request, CancellationToken cancellationToken)
        {
            sent.Requests.Enqueue(request);
            return Task.FromResult(new UsersUser.Dto.CreateUserResponseDto { UserId = sent.UsersId });
        }
    }

    /// <summary>
    /// The Dossiers and Files user handlers answer with fixed ids 3 and 4, unlike the Users id.
    /// </summary>
    private sealed class DossiersCreateUser(Sent sent) : IRequestHandler<DossiersUser.Command.CreateUserCommand, DossiersUser.Dto.CreateUserResponseDto>
    {
        public Task<DossiersUser.Dto.CreateUserResponseDto> Handle(DossiersUser.Command.CreateUserCommand request, CancellationToken cancellationToken)
        {
            sent.Requests.Enqueue(request);
            return Task.FromResult(new DossiersUser.Dto.CreateUserResponseDto { UserId = 3 });
        }
    }

    private sealed class FilesCreateUser(Sent sent) : IRequestHandler<FilesUser.Command.CreateUserCommand, FilesUser.Dto.CreateUserResponseDto>
    {
        public Task<FilesUser.Dto.CreateUserResponseDto> Handle(FilesUser.Command.CreateUserCommand request, CancellationToken cancellationToken)
        {
            sent.Requests.Enqueue(request);
            return Task.FromResult(new FilesUser.Dto.CreateUserResponseDto { UserId = 4 });
        }
    }

    /// <summary>
    /// Builds a fresh provider per test: logging, the shared Sent, MediatR over the DossierManager
    /// assembly, then the seven recording handlers registered as transient under the other modules'
    /// request types.
    /// </summary>
    private static ServiceProvider Build(Sent sent)
    {
        var services = new ServiceCollection();
        services.AddLogging();
        // Registered as a singleton so every transient handler gets the same Sent and records into
        // one queue.
        services.AddSingleton(sent);
        services.AddMediatR(c => c.RegisterServicesFromAssembly(typeof(DossierManagerAssembly).Assembly));
        services.AddTransient<IRequestHandler<UsersGroup.Command.CreateGroupCommand, UsersGroup.Dto.CreateGroupResponseDto>, UsersCreateGroup>();
        services.AddTransient<IRequestHandler<DossiersGroup.Command.CreateGroupCommand, DossiersGroup.Dto.CreateGroupResponseDto>, DossiersCreateGroup>();
        services.AddTransient<IRequestHandler<UsersGroup.Command.DeleteGroupCommand, UsersGroup.Dto.DeleteGroupResponseDto>, UsersDeleteGroup>();
        services.AddTransient<IRequestHandler<DossiersGroup.Command.DeleteGroupCommand, DossiersGroup.Dto.DeleteGroupResponseDto>, DossiersDeleteGroup>();
        services.AddTransient<IRequestHandler<UsersUser.Command.CreateUserCommand, UsersUser.Dto.CreateUserResponseDto>, UsersCreateUser>();
        services.AddTransient<IRequestHandler<DossiersUser.Command.CreateUserCommand, DossiersUser.Dto.CreateUserResponseDto>, DossiersCreateUser>();
        services.AddTransient<IRequestHandler<FilesUser.Command.CreateUserCommand, FilesUser.Dto.CreateUserResponseDto>, FilesCreateUser>();
        return services.BuildServiceProvider();
    }

    [Fact]
    public async Task CreateGroup_creates_the_Users_group_then_the_Dossiers_group_under_its_id()
    {
        var sent = new Sent();
        await using var provider = Build(sent);
        var idpTenantId = Guid.NewGuid();

        // ISender runs the DossierManager's own CreateGroup handler, which in turn sends the two
        // recorded commands.
        var result = await provider.GetRequiredService<ISender>().Send(new CreateGroupCommand
        {
            Group = new CreateGroupRequestDto { Name = "Handlers", IdpTenantId = idpTenantId, ExternalId = "grp-1", IsTenantHandler = true }
        });

        // The returned ExternalGroupId is the Users id, not the Dossiers id 7.
        Assert.Equal(sent.UsersId, result.ExternalGroupId);
        var requests = sent.Requests.ToList();
        // Exactly two calls, Users first, since the Dossiers group is created under the id the
        // Users call returned.
        Assert.Equal(2, requests.Count);
        var users = Assert.IsType<UsersGroup.Command.CreateGroupCommand>(requests[0]);
        // Every request field is copied onto the Users command, where the tenant property is
        // spelled IdPTenantId.
        Assert.Equal(("Handlers", idpTenantId, "grp-1", true), (users.Group!.Name, users.Group.IdPTenantId, users.Group.ExternalId, users.Group.IsTenantHandler));
        var dossiers = Assert.IsType<DossiersGroup.Command.CreateGroupCommand>(requests[1]);
        Assert.Equal(sent.UsersId, dossiers.Group.ExternalGroupId);
    }

    [Fact]
    public async Task DeleteGroup_deletes_the_group_in_Users_and_in_Dossiers()
    {
        var sent = new Sent();
        await using var provider = Build(sent);
        var groupId = Guid.NewGuid();

        await provider.GetRequiredService<ISender>().Send(new DeleteGroupCommand { Group = new DeleteGroupRequestDto { GroupId = groupId } });

        var requests = sent.Requests.ToList();
        Assert.Equal(2, requests.Count);
        // The same GroupId reaches Users as GroupId and Dossiers as ExternalGroupId, in that
        // order.
        Assert.Equal(groupId, Assert.IsType<UsersGroup.Command.DeleteGroupCommand>(requests[0]).Group!.GroupId);
        Assert.Equal(groupId, Assert.IsType<DossiersGroup.Command.DeleteGroupCommand>(requests[1]).Group.ExternalGroupId);
    }

    [Fact]
    public async Task CreateUser_creates_the_Users_user_then_the_Dossiers_and_Files_users_under_its_id()
    {
        var sent = new Sent();
        await using var provider = Build(sent);
        var idPUserId = Guid.NewGuid();
        var tenantId = Guid.NewGuid();

        // IsReadOnly and FromSystem are both true, so the assert shows they are passed through and
        // not left at their defaults.
        var result = await provider.GetRequiredService<ISender>().Send(new CreateUserCommand
        {
            User = new CreateUserRequestDto { IdPUserId = idPUserId, ExternalTenantId = tenantId, IsReadOnly = true, FromSystem = true }
        });

        Assert.Equal(sent.UsersId, result.ExternalUserId);
        var requests = sent.Requests.ToList();
        // Three calls: Users first, whose id then becomes ExternalUserId of both the Dossiers and
        // the Files user.
        Assert.Equal(3, requests.Count);
        var users = Assert.IsType<UsersUser.Command.CreateUserCommand>(requests[0]);
        Assert.Equal((idPUserId, tenantId, true, true), (users.User!.IdPUserId, users.User.ExternalTenantId, users.User.IsReadOnly, users.User.FromSystem));
        var dossiers = Assert.IsType<DossiersUser.Command.CreateUserCommand>(requests[1]);
        Assert.Equal((sent.UsersId, tenantId), (dossiers.User.ExternalUserId, dossiers.User.ExternalTenantId));
        var files = Assert.IsType<FilesUser.Command.CreateUserCommand>(requests[2]);
        // The Files user gets the same Users id and ExternalTenantId as the Dossiers user.
        Assert.Equal((sent.UsersId, tenantId), (files.User.ExternalUserId, files.User.ExternalTenantId));
    }
}
