// Stand-in for the outside processing system: endpoints on the routes of 017's EnterpriseRouteConstants.
// Not the vendor's code.

using System.ComponentModel.DataAnnotations;
using Brateria.Enterprise.DossierManager.Contracts.V1.Constants;
using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Command;
using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;

namespace Brateria.Stubs.ProcessingServer;

public static class ProcessingServerApp
{
    public const string DefaultUrl = "http://127.0.0.1:5080";
    public const string ManualValidationPath = "manualvalidation";

    /// <summary>
    /// Builds the server; it listens on <see cref="DefaultUrl"/> unless --urls (or ASPNETCORE_URLS) says otherwise.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrWhiteSpace(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls(DefaultUrl);
        }

        builder.Services.AddSingleton<ProcessStore>();

        var app = builder.Build();
        Map(app);
        return app;
    }

    private static void Map(WebApplication app)
    {
        var processes = app.MapGroup(EnterpriseRouteConstants.Processes);

        processes.MapPost("", (CreateProcessCommand? command, ProcessStore store) =>
        {
            if (Invalid(command?.Process) is { } problem) return problem;
            var p = command!.Process;
            // The request is only recorded. No work is started and the stored record is never
            // updated afterwards, so get-by-id and get-all return it exactly as it was first
            // stored.
            var id = store.Add(new StoredProcess
            {
                ActivityName = "process",
                ProjectId = p.ProjectId, AccountId = p.AccountId, FlowId = p.WorkflowId,
                DossierId = p.DossierId, DossierDocumentId = p.DossierDocumentId,
                TagDescription = p.TagDescription, AccessLabel = p.AccessLabel, Priority = p.Priority,
                GroupId = p.GroupId, DocumentCount = 1, Request = p
            });
            return Results.Ok(new CreateProcessResponseDto { ProcessId = id });
        });

        processes.MapPost(EnterpriseRouteConstants.ProcessReprocessing,
            (CreateProcessReprocessCommand? command, ProcessStore store, HttpRequest http) =>
        {
            if (Invalid(command?.Process) is { } problem) return problem;
            var p = command!.Process;
            var id = store.Add(new StoredProcess
            {
                ActivityName = "reprocessing",
                ProjectId = p.ProjectId, AccountId = p.AccountId, FlowId = p.WorkflowId,
                DossierId = p.DossierId, DossierDocumentId = p.DossierDocumentId,
                TagDescription = p.TagDescription, AccessLabel = p.AccessLabel, Priority = p.Priority,
                GroupId = p.GroupId, DocumentCount = 1, Request = p
            });
            return Results.Ok(new CreateProcessReprocessResponseDto
            {
                ProcessId = id,
                ManualValidationUrl = ValidationUrl(http, p.DossierId, $"process/{id}")
            });
        });

        processes.MapPost(EnterpriseRouteConstants.ProcessReprocessingBulk,
            (CreateProcessReprocessBulkCommand? command, ProcessStore store, HttpRequest http) =>
        {
            if (Invalid(command?.Process) is { } problem) return problem;
            var p = command!.Process;
            foreach (var document in p.Documents!)
            {
                if (Invalid(document) is { } documentProblem) return documentProblem;
            }

            // Each document becomes its own process, tied together by the group the caller sent (or a new one).
            var groupId = p.GroupId ?? Guid.NewGuid();
            var ids = new Dictionary<Guid, int?>();
            foreach (var document in p.Documents!)
            {
                ids[document.DossierDocumentId!.Value] = store.Add(new StoredProcess
                {
                    ActivityName = "reprocessingbulk",
                    ProjectId = p.ProjectId, AccountId = p.AccountId, FlowId = p.WorkflowId,
                    DossierId = p.DossierId, DossierDocumentId = document.DossierDocumentId,
                    TagDescription = document.TagDescription, AccessLabel = p.AccessLabel, Priority = p.Priority,
                    GroupId = groupId, DocumentCount = 1, Request = new { bulk = p with { Documents = null }, document }
                });
            }

            return Results.Ok(new CreateProcessReprocessBulkResponseDto
            {
                ManualValidationUrl = ValidationUrl(http, p.DossierId, $"group/{groupId}"),
                DocumentProcessIds = ids
            });
        });

        processes.MapDelete(EnterpriseRouteConstants.ProcessReprocessingBulkByGroupId, (Guid groupId, ProcessStore store) =>
            Results.Ok(new DeleteProcessesByGroupIdResponseDto { DeletedProcessIds = store.RemoveGroup(groupId) }));

        processes.MapPost(EnterpriseRouteConstants.ProcessExporting, (CreateProcessExportCommand? command, ProcessStore store) =>
        {
            if (Invalid(command?.Process) is { } problem) return problem;
            var p = command!.Process;
            var id = store.Add(new StoredProcess
            {
                ActivityName = "exporting",
                ProjectId = p.ProjectId, AccountId = p.AccountId, FlowId = p.WorkflowId,
                DossierId = p.DossierId, TagDescription = p.FileName, DocumentCount = p.PartCount, Request = p
            });
            return Results.Ok(new CreateProcessExportResponseDto { ProcessId = id });
        });

        processes.MapGet(EnterpriseRouteConstants.ProcessesGetById, (int? id, ProcessStore store) =>
        {
            if (id is null) return Results.ValidationProblem(new Dictionary<string, string[]> { ["id"] = ["The Id field is required."] });
            return store.Get(id.Value) is { } process ? Results.Ok(process.ToDto()) : Results.NotFound();
        });

        processes.MapGet(EnterpriseRouteConstants.ProcessesGetAll, (ProcessStore store) =>
            Results.Ok(store.All().Select(p => p.ToDto())));

        // The page a manual-validation URL points at: what was kept for that dossier and process/group. The portal
        // appends its own query (app, returnurl, groupId, commentid; processids joined with '-' on re-validation);
        // process ids given there choose the processes instead of the address.
        app.MapGet($"{ManualValidationPath}/{{dossierId:int}}/process/{{processId:int}}", (int dossierId, int processId, string? processids, ProcessStore store) =>
            ValidationPage(store, dossierId, processids, p => p.Id == processId));
        app.MapGet($"{ManualValidationPath}/{{dossierId:int}}/group/{{groupId:guid}}", (int dossierId, Guid groupId, string? processids, ProcessStore store) =>
            ValidationPage(store, dossierId, processids, p => p.GroupId == groupId));
    }

    private static IResult ValidationPage(ProcessStore store, int dossierId, string? processIds, Func<StoredProcess, bool> addressed)
    {
        var chosen = processIds?.Split('-', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToHashSet();
        var kept = store.All()
            .Where(p => p.DossierId == dossierId)
            .Where(p => chosen is null ? addressed(p) : chosen.Contains(p.Id))
            .Select(p => new { process = p.ToDto(), p.GroupId, p.DossierDocumentId, request = p.Request })
            .ToList();
        return kept.Count == 0 ? Results.NotFound() : Results.Ok(kept);
    }

    /// <summary>
    /// The manual-validation address for what was just sent: this server, the dossier and the process or group.
    /// </summary>
    private static Uri ValidationUrl(HttpRequest http, int? dossierId, string address) =>
        new($"{http.Scheme}://{http.Host}{http.PathBase}/{ManualValidationPath}/{dossierId}/{address}");

    /// <summary>
    /// The contracts' DataAnnotations: a missing "process" or a failing attribute is a 400.
    /// </summary>
    private static IResult? Invalid(object? dto)
    {
        if (dto is null)
        {
            return Results.ValidationProblem(new Dictionary<string, string[]> { ["process"] = ["The Process field is required."] });
        }

        var results = new List<ValidationResult>();
        if (Validator.TryValidateObject(dto, new ValidationContext(dto), results, validateAllProperties: true))
        {
            return null;
        }

        return Results.ValidationProblem(results
            .SelectMany(r => r.MemberNames.DefaultIfEmpty(string.Empty), (r, m) => (Member: m, r.ErrorMessage))
            .GroupBy(e => e.Member)
            .ToDictionary(g => g.Key, g => g.Select(e => e.ErrorMessage ?? "Invalid").ToArray()));
    }
}
