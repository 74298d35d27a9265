using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Brateria.DossierManager.Security.CredentialStore;
using Brateria.DossierManager.Security.Extensions;
using Brateria.DossierManager.Security.Tools;

namespace Brateria.Tests.Security;

public sealed class SecretsToolTests : IDisposable
{
    private readonly String _storeFolder = Path.Combine(Path.GetTempPath(), "brateria-secrets-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(_storeFolder))
        {
            Directory.Delete(_storeFolder, recursive: true);
        }
    }

    // Each call builds its own host as StartupHelper.RunSecretsTool does, so "get" and "list" read
    // what an earlier process stored.
    private (Int32 ExitCode, String Output) RunTool(params String[] args)
    {
        HostApplicationBuilder builder = Host.CreateApplicationBuilder();
        builder.Configuration.AddInMemoryCollection(new Dictionary<String, String?> { [FileSecretStore.PathKey] = _storeFolder });
        builder.Services.AddBrateriaSecurity("Brateria.DossierManager.Api");

        using IHost host = builder.Build();
        StringWriter output = new();
        Int32 exitCode = new SecretsManagementTool(host, output).Run(args);
        return (exitCode, output.ToString());
    }

    [Fact]
    public void Set_then_get_then_list_round_trips_through_the_encrypted_local_store()
    {
        var set = RunTool("set", "Authentication:Configuration:SecretKey", "s3cret-value-42");
        var get = RunTool("get", "authentication:configuration:secretkey");
        var list = RunTool("list");

        Assert.Equal(0, set.ExitCode);
        Assert.Equal("Stored 'Authentication:Configuration:SecretKey' = s3****42", set.Output.Trim());
        Assert.Equal(0, get.ExitCode);
        Assert.Equal("authentication:configuration:secretkey = s3****42", get.Output.Trim());
        Assert.Equal(0, list.ExitCode);
        Assert.Equal("Authentication:Configuration:SecretKey", list.Output.Trim());

        String storeFile = Directory.GetFiles(_storeFolder, "*.secrets.json").Single();
        Assert.DoesNotContain("s3cret-value-42", File.ReadAllText(storeFile));
    }
}
