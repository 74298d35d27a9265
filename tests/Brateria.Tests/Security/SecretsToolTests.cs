/*
 * Runs SecretsManagementTool in-process against the encrypted local store in a per-test folder and
 * checks its output and exit codes. The tests cover the set, get and list round trip, help and
 * usage on bad input, value masking, and the error when a Key Vault command has no vault URI.
 */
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
        // The tool prints to the given writer, so its text can be compared, and returns the exit
        // code.
        Int32 exitCode = new SecretsManagementTool(host, output).Run(args);
        return (exitCode, output.ToString());
    }

    [Fact]
    public void Set_then_get_then_list_round_trips_through_the_encrypted_local_store()
    {
        var set = RunTool("set", "Authentication:Configuration:SecretKey", "s3cret-value-42");
        // Lookup ignores key case. get echoes the key as typed, while list shows the casing it was
        // stored with.
        var get = RunTool("get", "authentication:configuration:secretkey");
        var list = RunTool("list");

        Assert.Equal(0, set.ExitCode);
        // The mask keeps the first two and last two characters, so s3cret-value-42 shows as
        // s3****42.
        Assert.Equal("Stored 'Authentication:Configuration:SecretKey' = s3****42", set.Output.Trim());
        Assert.Equal(0, get.ExitCode);
        Assert.Equal("authentication:configuration:secretkey = s3****42", get.Output.Trim());
        Assert.Equal(0, list.ExitCode);
        Assert.Equal("Authentication:Configuration:SecretKey", list.Output.Trim());

        String storeFile = Directory.GetFiles(_storeFolder, "*.secrets.json").Single();
        // The value must not appear in plain text in the single store file.
        Assert.DoesNotContain("s3cret-value-42", File.ReadAllText(storeFile));
    }

    [Theory]
    [InlineData("")]
    [InlineData("rotate")]
    public void A_missing_or_unknown_command_prints_the_help_and_returns_1(String command)
    {
        // RemoveEmptyEntries turns the empty command into no arguments at all rather than one
        // empty argument.
        var run = RunTool(command.Split(' ', StringSplitOptions.RemoveEmptyEntries));

        Assert.Equal(1, run.ExitCode);
        Assert.StartsWith("Usage: secrets <command>", run.Output);
        Assert.Contains("keyvault <get|set|list> [args]", run.Output);
    }

    [Theory]
    [InlineData("set OnlyAKey", "Usage: secrets set <key> <value>")]
    [InlineData("get", "Usage: secrets get <key>")]
    [InlineData("keyvault", "Usage: secrets keyvault <get|set|list> [key] [value]")]
    [InlineData("keyvault set OnlyAKey", "Usage: secrets keyvault <get|set|list> [key] [value]")]
    public void Too_few_arguments_print_the_command_usage_and_return_1(String command, String usage)
    {
        // No vault is configured here, so a keyvault command that got past its usage check would throw.
        var run = RunTool(command.Split(' '));

        // Only the usage line is printed, unlike the full help shown for a missing or unknown
        // command.
        Assert.Equal((1, usage), (run.ExitCode, run.Output.Trim()));
    }

    [Fact]
    public void Values_of_four_characters_or_less_are_fully_masked_and_a_missing_secret_shows_as_empty()
    {
        var set = RunTool("set", "Pin", "1234");
        var get = RunTool("get", "Missing:Key");

        // Four characters are masked entirely, so nothing of a short value shows.
        Assert.Equal((0, "Stored 'Pin' = ****"), (set.ExitCode, set.Output.Trim()));
        // A missing key is not an error: the exit code is 0 and the value shows as (empty).
        Assert.Equal((0, "Missing:Key = (empty)"), (get.ExitCode, get.Output.Trim()));
    }

    [Fact]
    public void A_keyvault_command_without_a_vault_uri_names_the_setting_to_set()
    {
        // The error escapes Run as an exception rather than becoming an exit code.
        var error = Assert.Throws<InvalidOperationException>(() => RunTool("keyvault", "list"));

        Assert.Contains("SecretProvider:KeyVault:VaultUri", error.Message);
    }
}
