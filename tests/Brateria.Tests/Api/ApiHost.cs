using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Npgsql;
using Brateria.Dossiers.Extensions;
using Brateria.DossierManager.Api.Extensions;
using Brateria.DossierManager.Api.HealthChecks;

namespace Brateria.Tests.Api;

/// <summary>
/// The API host as StartupHelper.SetupBuilder builds it, every step but its two licence lines (which
/// always refuse), then StartupHelper.BuildApp and SeedTenants, served by Kestrel on a free loopback
/// port. Settings are the API's appsettings.json, against the PostgreSQL database .ci/run prepares
/// (db/apply-schema.sh); file storage goes to temporary folders, and the Seq and Elasticsearch
/// addresses point at unused loopback ports (no test here reaches them).
/// </summary>
public sealed class ApiHost : IAsyncLifetime
{
    private readonly string _filesFolder = Path.Combine(Path.GetTempPath(), "api-files-" + Guid.NewGuid().ToString("N"));
    private WebApplication? _app;

    public HttpClient Client { get; private set; } = null!;

    public IConfiguration Configuration => _app!.Configuration;

    public string SeededTenantId => Configuration["Authentication:Configuration:AllowedTenantIds"]!.Split(';')[0];

    public string SeededTenantName => Configuration["Authentication:Configuration:AllowedTenantNames"]!.Split(';')[0];

    public async Task InitializeAsync()
    {
        var url = $"http://127.0.0.1:{FreePort()}";
        var builder = CreateBuilder(url, _filesFolder);
        builder.WebHost.UseUrls(url);

        _app = await StartAsync(builder);

        Client = new HttpClient { BaseAddress = new Uri(url) };
    }

    public async Task DisposeAsync()
    {
        Client?.Dispose();
        if (_app != null)
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        if (Directory.Exists(_filesFolder))
        {
            Directory.Delete(_filesFolder, recursive: true);
        }
    }

    /// <summary>
    /// StartupHelper.SetupBuilder, step by step, without the two Aspose licence lines (which always
    /// refuse), then StartupHelper.BuildApp and SeedTenants; the started application.
    /// </summary>
    internal static async Task<WebApplication> StartAsync(WebApplicationBuilder builder)
    {
        StartupHelper.ConfigureSecrets(builder);

        builder.Services.AddDossiersServices();
        Step("SetupLogging", builder);
        Step("ConfigureLogicProjectServices", builder.Services);
        Step("ConfigureElasticSearch", builder, builder.Services);
        Step("SetupDatabaseAccess", builder);
        Step("ConfigureSwaggerOpenApi", builder);
        builder.ConfigureAuthentication();
        builder.ConfigureServices();
        Step("SetupFileStorage", builder);
        Step("ConfigureSeqForAccess", builder);
        builder.Services.AddApplicationHealthChecks();

        var app = StartupHelper.BuildApp(builder);
        StartupHelper.SeedTenants(app, builder);
        await app.StartAsync();
        return app;
    }

    /// <summary>
    /// A builder with the API's content root and settings, and this machine's test overrides.
    /// </summary>
    public static WebApplicationBuilder CreateBuilder(string url, string filesFolder)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            ApplicationName = typeof(StartupHelper).Assembly.GetName().Name,
            ContentRootPath = ApiFolder(),
            EnvironmentName = "Development"
        });

        var files = Path.Combine(filesFolder, "files");
        var systemFiles = Path.Combine(filesFolder, "systemfiles");
        Directory.CreateDirectory(files);
        Directory.CreateDirectory(systemFiles);
        var unused = $"http://127.0.0.1:{FreePort()}";
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Kestrel:Endpoints:Http:Url"] = url,
            ["Authentication:DownstreamApi:BaseUrl"] = url,
            ["FileStorageFilesRoot"] = files,
            ["FileStorageSystemFilesRoot"] = systemFiles,
            ["SeqSettings:Uri"] = unused,
            ["Serilog:WriteTo:1:Args:serverUrl"] = unused,
            ["ElasticSearchSettings:Uris"] = unused,
            ["Enterprise:ProcessReprocessing:BaseUrl"] = unused,
            ["Authentication:Configuration:ClientSecret"] = "client-secret-" + Guid.NewGuid()
        });
        return builder;
    }

    internal static void Step(string name, params object[] arguments)
    {
        var method = typeof(StartupHelper).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static)
                     ?? throw new MissingMethodException(nameof(StartupHelper), name);
        try
        {
            method.Invoke(null, arguments);
        }
        catch (TargetInvocationException exception) when (exception.InnerException != null)
        {
            throw exception.InnerException;
        }
    }

    private static string ApiFolder()
    {
        for (var folder = new DirectoryInfo(AppContext.BaseDirectory); folder != null; folder = folder.Parent)
        {
            var candidate = Path.Combine(folder.FullName, "010_BrateriaDossierManagerApi");
            if (File.Exists(Path.Combine(candidate, "appsettings.json")))
            {
                return candidate;
            }
        }

        throw new DirectoryNotFoundException("010_BrateriaDossierManagerApi not found above the test output.");
    }

    /// <summary>
    /// Starts a stand-in from the test output (its assembly beside the tests) on the given loopback
    /// address, with further arguments, and waits until it answers.
    /// </summary>
    internal static async Task<Process> StartStandInAsync(string assembly, string url, params string[] arguments)
    {
        var start = new ProcessStartInfo("dotnet")
        {
            ArgumentList = { Path.Combine(AppContext.BaseDirectory, assembly), "--urls", url },
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        foreach (var argument in arguments)
        {
            start.ArgumentList.Add(argument);
        }

        var process = Process.Start(start)!;
        process.OutputDataReceived += (_, _) => { };
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        using var http = new HttpClient { BaseAddress = new Uri(url) };
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                await http.GetAsync("/");
                return process;
            }
            catch (HttpRequestException) when (attempt < 100)
            {
                await Task.Delay(100);
            }
        }
    }

    /// <summary>
    /// Marks the login account of the identity provider's user as global administrator, as an
    /// operator would: no endpoint makes one.
    /// </summary>
    internal static async Task MarkGlobalAdminAsync(IConfiguration configuration, string userUniqueIdentifier)
    {
        await using var connection = new NpgsqlConnection(configuration["ConnectionStrings:DossierManager"]);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand("UPDATE \"Users\".\"IdPUser\" SET \"IsGlobalAdmin\" = true WHERE \"UserUniqueIdentifier\" = @id", connection);
        command.Parameters.AddWithValue("id", userUniqueIdentifier);
        Assert.Equal(1, await command.ExecuteNonQueryAsync());
    }

    /// <summary>
    /// Runs SQL taking parameters on the shared database and returns the first column of the first row
    /// (null for none or a database null).
    /// </summary>
    internal static async Task<object?> ScalarAsync(IConfiguration configuration, string sql, params (string Name, object Value)[] parameters)
    {
        await using var connection = new NpgsqlConnection(configuration["ConnectionStrings:DossierManager"]);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        foreach (var (name, value) in parameters)
        {
            command.Parameters.AddWithValue(name, value);
        }

        var result = await command.ExecuteScalarAsync();
        return result is DBNull ? null : result;
    }

    /// <summary>The upload form as the portal sends it to api/dossiermanager/v1/document.</summary>
    internal static MultipartFormDataContent UploadForm(int dossierId, string fileName, byte[] content, string contentType) => new()
    {
        { new StringContent(dossierId.ToString(CultureInfo.InvariantCulture)), "Document.DossierId" },
        { new ByteArrayContent(content) { Headers = { ContentType = new MediaTypeHeaderValue(contentType) } }, "Document.FormFile", fileName }
    };

    /// <summary>
    /// The unpack workflow is global, and uploads need it: made (through the host's authorised
    /// send) only when none exists.
    /// </summary>
    internal static async Task EnsureUnpackWorkflowAsync(Func<HttpMethod, string, object?, Task<HttpResponseMessage>> send)
    {
        using var existing = await send(HttpMethod.Get, "api/settings/v1/workflow/unpackdocuments", null);
        if (existing.IsSuccessStatusCode)
        {
            return;
        }

        using var created = await send(HttpMethod.Post, "api/settings/v1/workflow/unpackdocuments", new { workflow = new { name = "Uitpakken", projectId = 7, workflowId = 8, accountId = 9 } });
        Assert.True(created.IsSuccessStatusCode, await created.Content.ReadAsStringAsync());
    }

    internal static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
