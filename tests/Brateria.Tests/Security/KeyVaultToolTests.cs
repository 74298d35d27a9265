/*
 * Runs the secrets tool's Key Vault commands as a separate process against a Key Vault server app
 * hosted in this test. InitializeAsync starts the server on one free port and gives it the
 * identity header to expect, a certificate path inside the folder the tool will trust, and the
 * proxy address. RunToolAsync then starts the tool with environment variables pointing at the same
 * ports, header and folder. DisposeAsync stops the server and deletes the folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Brateria.DossierManager.Api.Extensions;
using Brateria.Stubs.KeyVaultServer;

namespace Brateria.Tests.Security;

/// <summary>
/// The secrets tool's Key Vault commands, run as the README says (the API's program with first argument
/// "secrets") in a process of their own, against the Key Vault stand-in started here. The tool's process finds
/// everything through its environment: the vault URI setting, the App Service managed identity
/// (IDENTITY_ENDPOINT/IDENTITY_HEADER), the stand-in's certificate (SSL_CERT_DIR) and the way to the vault's
/// host name (HTTPS_PROXY).
/// </summary>
public sealed class KeyVaultToolTests : IAsyncLifetime
{
    /// <summary>
    /// Unique per test instance. It is the tool's working directory and holds the trust folder and
    /// the local credential store.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "brateria-keyvault-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Random per run. The same value goes to the server and to the tool's IDENTITY_HEADER, so the
    /// two agree.
    /// </summary>
    private readonly string _identityHeader = Guid.NewGuid().ToString("N");
    private readonly int _vaultPort = FreePort();
    private readonly int _proxyPort = FreePort();
    private WebApplication _vault = null!;

    public async Task InitializeAsync()
    {
        _vault = KeyVaultServerApp.Build([
            "--urls", $"https://127.0.0.1:{_vaultPort}",
            "--KeyVaultServer:IdentityHeader", _identityHeader,
            "--KeyVaultServer:CertificateFile", Path.Combine(_folder, "trust", "keyvault.pem"),
            "--KeyVaultServer:ProxyUrl", $"http://127.0.0.1:{_proxyPort}"
        ]);
        await _vault.StartAsync();
    }

    public async Task DisposeAsync()
    {
        await _vault.StopAsync();
        await _vault.DisposeAsync();
        Directory.Delete(_folder, recursive: true);
    }

    [Fact]
    public async Task Keyvault_set_then_get_then_list_reach_the_vault_with_a_managed_identity_token()
    {
        var set = await RunToolAsync("keyvault", "set", "Authentication:Configuration:SecretKey", "vault-value-1234");
        var get = await RunToolAsync("keyvault", "get", "Authentication:Configuration:SecretKey");
        var list = await RunToolAsync("keyvault", "list");

        Assert.Equal((0, "Stored 'Authentication:Configuration:SecretKey' = va****34 in Key Vault"), set);
        Assert.Equal((0, "Authentication:Configuration:SecretKey = va****34"), get);
        // list prints the vault's own secret name: the application prefix plus the key with each
        // colon replaced by a hyphen.
        Assert.Equal((0, "Brateria-DossierManager-Api-Authentication-Configuration-SecretKey"), list);
        // Read back in-process from the server's SecretVault to prove the full value, not just the
        // masked echo, reached the vault.
        var stored = _vault.Services.GetRequiredService<SecretVault>().Get("Brateria-DossierManager-Api-Authentication-Configuration-SecretKey", null);
        Assert.Equal("vault-value-1234", stored?.Value);
    }

    private async Task<(int ExitCode, string Output)> RunToolAsync(params string[] arguments)
    {
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            WorkingDirectory = _folder,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        start.ArgumentList.Add(typeof(StartupHelper).Assembly.Location);
        start.ArgumentList.Add("secrets");
        foreach (var argument in arguments)
        {
            start.ArgumentList.Add(argument);
        }

        // The vault URI uses the host name rather than 127.0.0.1. Reaching that host depends on
        // HTTPS_PROXY below sending requests to the proxy port.
        start.Environment["SecretProvider__KeyVault__VaultUri"] = $"https://{KeyVaultServerApp.DefaultVaultHostName}:{_vaultPort}/";
        start.Environment["SecretProvider__CredentialStore__Path"] = Path.Combine(_folder, "store");
        start.Environment["IDENTITY_ENDPOINT"] = $"https://127.0.0.1:{_vaultPort}{KeyVaultServerApp.TokenPath}";
        start.Environment["IDENTITY_HEADER"] = _identityHeader;
        start.Environment["SSL_CERT_DIR"] = Path.Combine(_folder, "trust");
        start.Environment["HTTPS_PROXY"] = $"http://127.0.0.1:{_proxyPort}";

        using var process = Process.Start(start)!;
        // Both streams are read before waiting, so a full output pipe cannot block the child and
        // stall WaitForExitAsync.
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
        // After 60 seconds the wait is cancelled and throws, which fails the test instead of
        // hanging it.
        await process.WaitForExitAsync(timeout.Token);
        // A non-zero exit passes only when the error stream is empty. Otherwise the error text
        // becomes the failure message.
        Assert.True(process.ExitCode == 0 || (await error).Length == 0, await error);
        return (process.ExitCode, (await output).Trim());
    }

    private static int FreePort()
    {
        // Port 0 lets the OS pick a free port, which is read back and released for the server to
        // bind.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
