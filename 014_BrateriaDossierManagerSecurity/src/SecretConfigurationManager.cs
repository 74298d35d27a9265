/*
 * Resolves secrets according to the SecretProvider:Mode setting, which is read again on every
 * call. Key Vault mode and encrypted-file mode read only from configuration, while a blank or
 * unrecognised mode tries the local credential store first and then configuration. Writing,
 * removing and listing go either to the injected secret store or, through a lazily created client,
 * straight to Azure Key Vault, under names built the way the configuration loader expects. A
 * missing secret yields the caller's default or, when none is given, an InvalidOperationException.
 */
using System.Collections.Generic;
using Azure;
using Azure.Identity;
using Azure.Security.KeyVault.Secrets;
using Microsoft.Extensions.Configuration;
using Brateria.DossierManager.Security.CredentialStore;

namespace Brateria.DossierManager.Security;

/// <summary>
/// Resolves secrets according to the configured secret provider mode.
/// </summary>
public sealed class SecretConfigurationManager
{
    private const String KeyVaultMode = "KeyVault";
    private const String EncryptedFileMode = "EncryptedFile";

    private const String VaultUriKey = "SecretProvider:KeyVault:VaultUri";

    private readonly IConfiguration _configuration;
    private readonly ISecretStore _secretStore;
    private readonly String _applicationPrefix;
    /// <summary>
    /// Built on first Key Vault use; the result, including null when no valid vault URI is set, is
    /// kept for the lifetime of this instance.
    /// </summary>
    private readonly Lazy<SecretClient?> _vaultClient;

    public SecretConfigurationManager(
        IConfiguration configuration,
        ISecretStore secretStore,
        String applicationPrefix)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(secretStore);
        ArgumentNullException.ThrowIfNull(applicationPrefix);

        _configuration = configuration;
        _secretStore = secretStore;
        _applicationPrefix = applicationPrefix;
        _vaultClient = new(CreateVaultClient);
    }

    public String Mode => (_configuration["SecretProvider:Mode"] ?? String.Empty).Trim();

    /// <summary>
    /// Only a blank mode allows the credential store; any mode that is set, even an unrecognised
    /// one, leaves GetLegacySecret reading configuration alone.
    /// </summary>
    public Boolean AllowLocalCredentialStore => String.IsNullOrWhiteSpace(Mode);

    public String GetSecret(String key, String? defaultValue = null)
    {
        ArgumentException.ThrowIfNullOrEmpty(key);

        String currentMode = Mode;

        if (String.Equals(currentMode, KeyVaultMode, StringComparison.OrdinalIgnoreCase))
        {
            // Values from Azure Key Vault are registered in Configuration by
            // AddAzureKeyVault, so the plain configuration lookup is sufficient.
            return GetRequiredOrDefault(key, _configuration[key], defaultValue);
        }

        if (String.Equals(currentMode, EncryptedFileMode, StringComparison.OrdinalIgnoreCase))
        {
            // Encrypted-file mode has no local fallback. Only keys that carry the loaded
            // marker written by the encrypted-file provider are read from configuration.
            Boolean loadedFromFile = String.Equals(_configuration[SecretProviderKey.LoadedMarker(key)], "true", StringComparison.OrdinalIgnoreCase);

            // The value itself may be required. The default still applies when the selected
            // encrypted section does not contain the requested key.
            return GetRequiredOrDefault(key, loadedFromFile ? _configuration[key] : null, defaultValue);
        }

        // Reached when the mode is blank or matches neither name.
        return GetLegacySecret(key, defaultValue);
    }

    public void StoreSecret(String key, String secret)
    {
        // Goes to the secret store whatever the mode, so GetSecret reads a stored value back only
        // while the mode is blank and the store reports it is available.
        _secretStore.StoreSecret(key, secret);
    }

    public void RemoveSecret(String key)
    {
        _secretStore.RemoveSecret(key);
    }

    public IReadOnlyCollection<String> ListSecrets()
    {
        return _secretStore.ListSecrets();
    }

    public async Task<String?> GetVaultSecretAsync(String key, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(key);

        SecretClient vaultClient = RequireVaultClient();
        String vaultSecretName = BuildVaultSecretName(key);

        try
        {
            // Passing a null version reads the latest version of the secret.
            KeyVaultSecret secret = await vaultClient.GetSecretAsync(vaultSecretName, version: null, cancellationToken).ConfigureAwait(false);
            return secret.Value;
        }
        catch (RequestFailedException ex) when (ex.Status == 404)
        {
            // A 404 means the secret does not exist and is reported as null; other request
            // failures propagate.
            return null;
        }
    }

    public async Task StoreVaultSecretAsync(String key, String secret, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(key);
        ArgumentNullException.ThrowIfNull(secret);

        SecretClient vaultClient = RequireVaultClient();

        await vaultClient.SetSecretAsync(BuildVaultSecretName(key), secret, cancellationToken).ConfigureAwait(false);
    }

    public async Task RemoveVaultSecretAsync(String key, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(key);

        SecretClient vaultClient = RequireVaultClient();

        // Starts the deletion and returns without waiting for it to finish.
        await vaultClient.StartDeleteSecretAsync(BuildVaultSecretName(key), cancellationToken).ConfigureAwait(false);
    }

    public async Task<IReadOnlyCollection<String>> ListVaultSecretsAsync(CancellationToken cancellationToken = default)
    {
        SecretClient vaultClient = RequireVaultClient();
        List<String> names = [];

        // Lists every secret in the vault under its full name, not only the ones carrying this
        // application's prefix.
        await foreach (SecretProperties secret in vaultClient.GetPropertiesOfSecretsAsync(cancellationToken).ConfigureAwait(false))
        {
            names.Add(secret.Name);
        }

        return names;
    }

    private String GetLegacySecret(String key, String? defaultValue)
    {
        // The order is credential store, then configuration, then default; an empty stored value
        // counts as absent and falls through.
        if (AllowLocalCredentialStore && _secretStore.IsAvailable)
        {
            String? storedSecret = _secretStore.GetSecret(key);

            if (!String.IsNullOrEmpty(storedSecret))
            {
                return storedSecret;
            }
        }

        String? configuredSecret = _configuration[key];

        if (!String.IsNullOrEmpty(configuredSecret))
        {
            return configuredSecret;
        }

        return GetRequiredOrDefault(key, value: null, defaultValue);
    }

    private static String GetRequiredOrDefault(String key, String? value, String? defaultValue)
    {
        // Empty strings count as missing, but an empty default is still returned, so passing ""
        // turns a missing secret into "" instead of an exception.
        if (!String.IsNullOrEmpty(value))
        {
            return value;
        }

        if (defaultValue is not null)
        {
            return defaultValue;
        }

        throw new InvalidOperationException(
            $"Secret '{key}' was not found by the configured secret provider and no default value was supplied.");
    }

    private String BuildVaultSecretName(String key)
    {
        // Must produce the same name as BrateriaKeyVaultSecretManager.GetSecretName so values
        // written here are read by the configuration loader.
        String normalizedPrefix = _applicationPrefix.Replace(".", "-", StringComparison.Ordinal);
        String normalizedKey = key
            .Replace(":", "-", StringComparison.Ordinal)
            .Replace("_", "-", StringComparison.Ordinal);

        // Example: prefix "Dossier.Manager" and key "Auth:Client_Id" give
        // "Dossier-Manager-Auth-Client-Id".
        return $"{normalizedPrefix}-{normalizedKey}";
    }

    private SecretClient RequireVaultClient()
    {
        return _vaultClient.Value ?? throw new InvalidOperationException(
            $"No Azure Key Vault is configured. Set '{VaultUriKey}' to use Key Vault operations.");
    }

    private SecretClient? CreateVaultClient()
    {
        String? vaultUri = _configuration[VaultUriKey];

        // A relative or malformed URI also gives null, so RequireVaultClient reports the vault as
        // not configured.
        if (String.IsNullOrWhiteSpace(vaultUri) || !Uri.TryCreate(vaultUri, UriKind.Absolute, out Uri? uri))
        {
            return null;
        }

        // DefaultAzureCredential tries ambient credential sources in turn, such as environment
        // variables and managed identity.
        return new SecretClient(uri, new DefaultAzureCredential());
    }
}
