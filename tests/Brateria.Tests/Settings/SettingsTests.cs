/*
 * Drives the Settings module through MediatR with the same registrations the API uses, backed by
 * in-memory data access that gets a new Guid string for each test class instance. Each request or
 * repository call runs in its own DI scope through InScope, so scoped services are rebuilt per
 * call while stored data lives on between calls. Tenants are seeded, and dossier statuses read
 * back, directly through the repositories, so assertions check what handlers stored rather than
 * what they returned. The last two tests use a validator and the UnpackDocumentsWorkflow entity
 * without any handler.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Brateria.Core.Providers;
using Brateria.Settings.Application;
using Brateria.Settings.Application.Extensions;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Command;
using Brateria.Settings.Contracts.V1.Workflow.Command;
using Brateria.Settings.Contracts.V1.Workflow.Dto;
using Brateria.Settings.Contracts.V1.Workflow.Query;
using Brateria.Settings.Domain.Abstractions.Repositories;
using Brateria.Settings.Domain.Entities;
using Brateria.Settings.Extensions;
using ContractDisplayType = Brateria.Settings.Contracts.V1.Masterdata.Enums.DisplayType;

namespace Brateria.Tests.Settings;

/// <summary>
/// The Settings module as the API wires it (in-memory data access, InstallSettingsApplication),
/// driven through MediatR.
/// </summary>
public sealed class SettingsTests : IDisposable
{
    /// <summary>
    /// Root provider built once per instance; xUnit makes a new instance for each test, so no test
    /// sees another's data, and Dispose releases it.
    /// </summary>
    private readonly ServiceProvider _provider;

    public SettingsTests()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddDataAccessInMemorySettings(Guid.NewGuid().ToString());
        services.InstallSettingsApplication(SettingsApplicationAssemblyReference.Assembly);
        // Created once outside the factory below, so every scope's claims provider shares this
        // same empty HttpContext with no user or request data.
        var accessor = new HttpContextAccessor { HttpContext = new DefaultHttpContext() };
        // Logging is off, so the correlation id is never asked for.
        services.AddScoped<IAuthenticatedCustomClaimsProvider>(_ =>
            new AuthenticatedCustomClaimsProvider(accessor, NullLogger<AuthenticatedCustomClaimsProvider>.Instance, null!));
        _provider = services.BuildServiceProvider();
    }

    public void Dispose() => _provider.Dispose();

    /// <summary>
    /// The work is awaited inside the using so the scope is disposed only after the task finishes;
    /// returning the task unawaited would dispose scoped services while still in use.
    /// </summary>
    private async Task<T> InScope<T>(Func<IServiceProvider, Task<T>> work)
    {
        using var scope = _provider.CreateScope();
        return await work(scope.ServiceProvider);
    }

    private Task<T> Send<T>(IRequest<T> request) => InScope(sp => sp.GetRequiredService<ISender>().Send(request));

    /// <summary>
    /// InScope needs a Task&lt;T&gt;, so a request without a result is wrapped and returns a
    /// placeholder 0 that callers ignore.
    /// </summary>
    private Task Send(IRequest request) => InScope(async sp =>
    {
        await sp.GetRequiredService<ISender>().Send(request);
        return 0;
    });

    /// <summary>
    /// Tenants are made straight through the repository because the commands and queries below
    /// identify a tenant by its ExternalId Guid.
    /// </summary>
    private Task<int> CreateTenant(Guid externalId) =>
        InScope(sp => sp.GetRequiredService<ITenantRepository>().CreateTenantAsync(new Tenant { Id = 0, ExternalId = externalId }));

    /// <summary>
    /// Reads through the repository rather than a query handler, so the test sees the entities as
    /// stored, including domain DisplayType and IsSystem.
    /// </summary>
    private Task<IReadOnlyCollection<DossierUserStatus>> DossierStatuses(Guid externalId) =>
        InScope(sp => sp.GetRequiredService<IMasterdataRepository>().GetDossierUserStatusesByExternalTenantIdAsync(externalId));

    [Fact]
    public async Task Tenant_workflows_are_created_listed_per_tenant_and_deleted()
    {
        var tenantA = Guid.NewGuid();
        // A second tenant lets the test show that lists and lookups are limited to the owning
        // tenant.
        var tenantB = Guid.NewGuid();
        await CreateTenant(tenantA);
        await CreateTenant(tenantB);

        // The name has spaces around it; the assertion on it below expects the trimmed
        // "Anonimiseren".
        var created = await Send(new CreateAnonymizeWorkflowCommand
        {
            Workflow = new CreateAnonymizeWorkflowRequestDto
            {
                Name = "  Anonimiseren  ", ProjectId = 11, WorkflowId = 12, AccountId = 13, TenantId = tenantA
            }
        });
        var export = await Send(new CreateExportWorkflowCommand
        {
            Workflow = new CreateExportWorkflowRequestDto
            {
                Name = "Exporteren", ProjectId = 21, WorkflowId = 22, AccountId = 23, TenantId = tenantA
            }
        });

        // Tenant A also has an export workflow, yet the anonymize list holds one item, so lists
        // are kept per workflow kind.
        var forA = (await Send(new GetAnonymizeWorkflowsQuery { TenantId = tenantA })).ToList();
        var workflow = Assert.Single(forA);
        Assert.Equal((created.Id, "Anonimiseren", 11, 12, 13),
            (workflow.Id!.Value, workflow.Name, workflow.ProjectId!.Value, workflow.WorkflowId!.Value, workflow.AccountId!.Value));
        Assert.Empty(await Send(new GetAnonymizeWorkflowsQuery { TenantId = tenantB }));
        Assert.Equal("Exporteren", Assert.Single(await Send(new GetExportWorkflowsQuery { TenantId = tenantA })).Name);
        // Another tenant's workflow is not found.
        await Assert.ThrowsAsync<KeyNotFoundException>(() => Send(new GetExportWorkflowByIdQuery { Id = export.Id, ExternalTenantId = tenantB }));

        // Deleting by the anonymize workflow's id must leave the export workflow of the same
        // tenant in place, as the next two assertions check.
        await Send(new DeleteAnonymizeWorkflowCommand { Workflow = new DeleteAnonymizeWorkflowRequestDto { WorkflowId = created.Id } });

        Assert.Empty(await Send(new GetAnonymizeWorkflowsQuery { TenantId = tenantA }));
        Assert.Single(await Send(new GetExportWorkflowsQuery { TenantId = tenantA }));
    }

    [Fact]
    public async Task Dossier_statuses_refuse_system_edits_date_resets_and_bad_lengths_and_stay_unchanged()
    {
        var tenant = Guid.NewGuid();
        await CreateTenant(tenant);
        // A new tenant starts with its six default statuses.
        Assert.Equal(6, (await DossierStatuses(tenant)).Count);

        // Created with WithDate true so the later update can try to turn it off.
        await Send(new CreateDossierUserStatusCommand
        {
            Value = "Wacht op reactie", DisplayType = ContractDisplayType.Warning, IsActive = true, WithDate = true,
            VirtualTenantId = tenant
        });
        var added = (await DossierStatuses(tenant)).Single(s => s.Value == "Wacht op reactie");
        // The contract's Warning maps to the domain's Warning, and a user-created status is not a
        // system status.
        Assert.Equal((DisplayType.Warning, true, false), (added.DisplayType, added.WithDate, added.IsSystem));

        // Going from WithDate true to false is refused with the entity's own message, thrown as an
        // InvalidOperationException rather than a validation error.
        var dateReset = await Assert.ThrowsAsync<InvalidOperationException>(() => Send(new UpdateDossierUserStatusCommand
        {
            Id = added.Id, Value = "Wacht op antwoord", DisplayType = ContractDisplayType.Error, IsActive = true,
            WithDate = false, VirtualTenantId = tenant
        }));
        Assert.Equal(DossierUserStatus.WithDateResetValidationMessage, dateReset.Message);

        // Relies on "Nieuw" being one of the six defaults and flagged as a system status.
        var system = (await DossierStatuses(tenant)).Single(s => s.Value == "Nieuw");
        // The system check comes before the length check.
        var systemEdit = await Assert.ThrowsAsync<InvalidOperationException>(() => Send(new UpdateDossierUserStatusCommand
        {
            Id = system.Id, Value = "x", DisplayType = ContractDisplayType.Primary, IsActive = true, VirtualTenantId = tenant
        }));
        Assert.Equal(DossierUserStatus.SystemStatusEditValidationMessage, systemEdit.Message);

        // A one-character value is refused on create with the same kind of exception as the update
        // rules.
        var tooShort = await Assert.ThrowsAsync<InvalidOperationException>(() => Send(new CreateDossierUserStatusCommand
        {
            Value = "x", DisplayType = ContractDisplayType.Primary, VirtualTenantId = tenant
        }));
        Assert.Equal(DossierUserStatus.ValueLengthValidationMessage, tooShort.Message);

        var after = await DossierStatuses(tenant);
        // Six defaults plus the one added: none of the three refused commands added a row or
        // changed the added status.
        Assert.Equal(7, after.Count);
        Assert.Equal("Wacht op reactie", after.Single(s => s.Id == added.Id).Value);

        // The same rename and display change that failed before now succeeds because WithDate
        // stays true; IsActive false also takes effect.
        await Send(new UpdateDossierUserStatusCommand
        {
            Id = added.Id, Value = "Wacht op antwoord", DisplayType = ContractDisplayType.Error, IsActive = false,
            WithDate = true, VirtualTenantId = tenant
        });
        var updated = (await DossierStatuses(tenant)).Single(s => s.Id == added.Id);
        Assert.Equal(("Wacht op antwoord", DisplayType.Error, false), (updated.Value, updated.DisplayType, updated.IsActive));
    }

    [Fact]
    public async Task Workflow_validators_require_a_name_of_5_to_255_and_positive_numbers()
    {
        // The validator is taken from DI, showing that InstallSettingsApplication registers it.
        var errors = await InScope(async sp =>
        {
            var validator = sp.GetRequiredService<IValidator<CreateAnonymizeWorkflowRequestDto>>();
            var valid = await validator.ValidateAsync(new CreateAnonymizeWorkflowRequestDto
            {
                Name = "Anonimiseren", ProjectId = 1, WorkflowId = 1, AccountId = 1
            });
            Assert.True(valid.IsValid);
            // "kort" has 4 characters, one below the minimum of 5, and AccountId 0 is not
            // positive, so exactly these two properties fail.
            var invalid = await validator.ValidateAsync(new CreateAnonymizeWorkflowRequestDto
            {
                Name = "kort", ProjectId = 1, WorkflowId = 1, AccountId = 0
            });
            // Names are sorted so the comparison does not depend on the order the rules run in.
            return invalid.Errors.Select(e => e.PropertyName).Order().ToList();
        });
        Assert.Equal(["AccountId", "Name"], errors);

        // The unpack command checks its workflow only when one is given.
        var unpack = await InScope(async sp =>
        {
            var validator = sp.GetRequiredService<IValidator<CreateOrUpdateUnpackDocumentsWorkflowCommand>>();
            var without = await validator.ValidateAsync(new CreateOrUpdateUnpackDocumentsWorkflowCommand { Workflow = null! });
            // ProjectId 0 is not positive, so a given workflow is checked and fails.
            var with = await validator.ValidateAsync(new CreateOrUpdateUnpackDocumentsWorkflowCommand
            {
                Workflow = new CreateOrUpdateUnpackDocumentsWorkflowRequestDto
                {
                    Name = "Uitpakken", ProjectId = 0, WorkflowId = 1, AccountId = 1
                }
            });
            return (without.IsValid, with.IsValid);
        });
        Assert.Equal((true, false), unpack);
    }

    [Fact]
    public void Unpack_workflow_update_with_a_blank_name_fails_and_changes_nothing()
    {
        // Create trims the name and returns a result whose Value is the entity; a new unpack
        // workflow is both a system and an active one.
        var workflow = UnpackDocumentsWorkflow.Create("  Uitpakken ", 1, 2, 3).Value;
        Assert.Equal(("Uitpakken", true, true), (workflow.Name, workflow.IsSystem, workflow.IsActive));

        // A name of only spaces is blank after trimming, so Update returns a failed result with
        // code "Workflow.NameRequired" instead of throwing.
        var failed = workflow.Update("   ", 7, 8, 9);
        Assert.False(failed.IsSuccess);
        Assert.Equal("Workflow.NameRequired", failed.Error.Code);
        // None of the four values changed, including the numbers that were valid on their own, so
        // a failed update applies nothing.
        Assert.Equal(("Uitpakken", 1, 2, 3), (workflow.Name, workflow.ProjectId, workflow.WorkflowId, workflow.AccountId));

        // A valid update trims the name again and replaces all three numbers.
        Assert.True(workflow.Update(" Uitpakken 2 ", 7, 8, 9).IsSuccess);
        Assert.Equal(("Uitpakken 2", 7, 8, 9), (workflow.Name, workflow.ProjectId, workflow.WorkflowId, workflow.AccountId));
    }
}
