/*
 * Tests how SecretConfigurationManager picks the source of a secret from SecretProvider:Mode.
 * Every manager built here shares one temporary store folder, so a secret that one manager stores
 * is visible to the next.
 */
using Microsoft.Extensions.Configuration;
using Brateria.DossierManager.Security;
using Brateria.DossierManager.Security.CredentialStore;

namespace Brateria.Tests.Security;

public sealed class SecretConfigurationManagerTests : IDisposable
{
    private readonly String _storeFolder = Path.Combine(Path.GetTempPath(), "brateria-secrets-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(_storeFolder))
        {
            Directory.Delete(_storeFolder, recursive: true);
        }
    }

    private SecretConfigurationManager CreateManager(Dictionary<String, String?> settings)
    {
        // Changes the caller's dictionary to point the file store at this test's folder, which
        // Dispose removes.
        settings[FileSecretStore.PathKey] = _storeFolder;
        IConfiguration configuration = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
        return new SecretConfigurationManager(configuration, new FileSecretStore(configuration, "Brateria.Tests"), "Brateria.Tests");
    }

    [Fact]
    public void Blank_mode_prefers_the_local_store_but_any_other_mode_ignores_it()
    {
        // Stored through one manager and read back through the two others built on the same
        // folder.
        CreateManager(new()).StoreSecret("ApiKey", "from-store");

        SecretConfigurationManager blank = CreateManager(new() { ["ApiKey"] = "from-configuration" });
        // A mode that is not recognised also bypasses the store and falls back to configuration.
        SecretConfigurationManager misspelled = CreateManager(new() { ["SecretProvider:Mode"] = "KeyValt", ["ApiKey"] = "from-configuration" });

        Assert.Equal("from-store", blank.GetSecret("ApiKey"));
        Assert.Equal("from-configuration", misspelled.GetSecret("ApiKey"));
    }

    [Fact]
    public void Encrypted_file_mode_reads_only_keys_the_encrypted_file_marked_as_loaded()
    {
        SecretConfigurationManager manager = CreateManager(new()
        {
            ["SecretProvider:Mode"] = "EncryptedFile",
            ["ApiKey"] = "plain-appsettings-value",
            ["Authentication:Configuration:SecretKey"] = "value-from-encrypted-file",
            [SecretProviderKey.LoadedMarker("Authentication:Configuration:SecretKey")] = "true"
        });

        Assert.Equal("value-from-encrypted-file", manager.GetSecret("Authentication:Configuration:SecretKey"));
        // ApiKey has a configuration value but no loaded marker, so it counts as missing: the
        // default is returned, and without a default the call throws.
        Assert.Equal("fallback", manager.GetSecret("ApiKey", "fallback"));
        Assert.Throws<InvalidOperationException>(() => manager.GetSecret("ApiKey"));
    }
}
