/*
 * Maps Key Vault secret names to configuration keys for one application. A name is built by
 * turning dots in the application prefix and colons or underscores in the key into hyphens. Only
 * secrets that start with that hyphenated prefix are loaded, and each loaded name has the prefix
 * stripped and its hyphens turned back into colons.
 */
using Azure.Extensions.AspNetCore.Configuration.Secrets;
using Azure.Security.KeyVault.Secrets;

namespace Brateria.DossierManager.Security;

/// <summary>
/// Maps Azure Key Vault secrets into .NET configuration keys for one application prefix.
/// </summary>
public sealed class BrateriaKeyVaultSecretManager : KeyVaultSecretManager
{
    private readonly String _applicationPrefix;

    public BrateriaKeyVaultSecretManager(String applicationPrefix)
    {
        ArgumentException.ThrowIfNullOrEmpty(applicationPrefix);
        _applicationPrefix = applicationPrefix;
    }

    public static String GetSecretPrefix(String applicationPrefix)
    {
        ArgumentException.ThrowIfNullOrEmpty(applicationPrefix);

        // For "Dossier.Manager" this gives "Dossier-Manager-"; the trailing hyphen stops a name
        // like "Dossier-ManagerX-Key" from matching.
        return applicationPrefix.Replace(".", "-", StringComparison.Ordinal) + "-";
    }

    public static String GetSecretName(String applicationPrefix, String key)
    {
        ArgumentException.ThrowIfNullOrEmpty(applicationPrefix);
        ArgumentException.ThrowIfNullOrEmpty(key);

        String normalized = key
            .Replace(":", "-", StringComparison.Ordinal)
            .Replace("_", "-", StringComparison.Ordinal);
        return GetSecretPrefix(applicationPrefix) + normalized;
    }

    public static String MapSecretNameToConfigurationKey(String applicationPrefix, String secretName)
    {
        ArgumentException.ThrowIfNullOrEmpty(applicationPrefix);
        ArgumentException.ThrowIfNullOrEmpty(secretName);

        String prefix = GetSecretPrefix(applicationPrefix);
        // The prefix comparison ignores case, and a name without the prefix keeps all its text;
        // "Dossier-Manager-Authentication-Configuration-SecretKey" becomes
        // "Authentication:Configuration:SecretKey".
        String withoutPrefix = secretName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
            ? secretName[prefix.Length..]
            : secretName;

        return withoutPrefix
            .Replace("--", ":", StringComparison.Ordinal)
            .Replace("-", ":", StringComparison.Ordinal);
    }

    public override String GetKey(KeyVaultSecret secret)
    {
        ArgumentNullException.ThrowIfNull(secret);
        return MapSecretNameToConfigurationKey(_applicationPrefix, secret.Name);
    }

    public override Boolean Load(SecretProperties secret)
    {
        ArgumentNullException.ThrowIfNull(secret);
        // Returning false skips the secret, so other applications' secrets in a shared vault never
        // enter this configuration.
        return secret.Name.StartsWith(GetSecretPrefix(_applicationPrefix), StringComparison.OrdinalIgnoreCase);
    }
}
