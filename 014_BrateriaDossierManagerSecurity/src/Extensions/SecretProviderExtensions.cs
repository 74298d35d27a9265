using Azure.Identity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;

namespace Brateria.DossierManager.Security.Extensions;

public static class SecretProviderExtensions
{
    private const String KeyVaultMode = "KeyVault";
    private const String EncryptedFileMode = "EncryptedFile";

    private const String VaultUriKey = "SecretProvider:KeyVault:VaultUri";
    private const String EncryptedFileSection = "SecretProvider:EncryptedFile";

    /// <summary>
    /// Adds the configuration source of the mode set in <c>SecretProvider:Mode</c>: Azure Key Vault
    /// (secrets named with the application prefix) or the CMS encrypted secrets file. Any other mode
    /// adds nothing, so <see cref="SecretConfigurationManager"/> falls back to plain configuration.
    /// The mode whose source was added is recorded under <c>SecretProvider:ActiveMode</c>.
    /// </summary>
    /// <param name="configuration">The application's configuration.</param>
    /// <param name="applicationPrefix">Instance name of the application, e.g. "Brateria.DossierManager.Api".</param>
    /// <param name="environmentName">Host environment; names the default encrypted file, "secrets.{environment}.p7m".</param>
    public static ConfigurationManager AddBrateriaSecretProvider(this ConfigurationManager configuration, String applicationPrefix, String environmentName)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentException.ThrowIfNullOrEmpty(applicationPrefix);
        ArgumentException.ThrowIfNullOrEmpty(environmentName);

        String mode = (configuration[SecretProviderKey.ModeKey] ?? String.Empty).Trim();

        if (String.Equals(mode, KeyVaultMode, StringComparison.OrdinalIgnoreCase))
        {
            String? vaultUri = configuration[VaultUriKey];
            if (String.IsNullOrWhiteSpace(vaultUri) || !Uri.TryCreate(vaultUri, UriKind.Absolute, out Uri? uri))
            {
                throw new InvalidOperationException($"Set '{VaultUriKey}' to the vault's absolute URI to use the {KeyVaultMode} secret provider.");
            }

            configuration.AddAzureKeyVault(uri, new DefaultAzureCredential(), new BrateriaKeyVaultSecretManager(applicationPrefix));
        }
        else if (String.Equals(mode, EncryptedFileMode, StringComparison.OrdinalIgnoreCase))
        {
            IConfigurationSection section = configuration.GetSection(EncryptedFileSection);
            BrateriaEncryptedFileConfigurationSource source = new()
            {
                Path = ResolvePath(configuration, section["Path"] ?? $"secrets.{environmentName}.p7m"),
                CertificateThumbprint = section["CertificateThumbprint"] ?? String.Empty,
                ApplicationPrefix = applicationPrefix
            };
            source.CertificateStoreName = section["CertificateStoreName"] ?? source.CertificateStoreName;
            source.CertificateStoreLocation = section["CertificateStoreLocation"] ?? source.CertificateStoreLocation;

            ((IConfigurationBuilder)configuration).Add(source);
        }
        else
        {
            return configuration;
        }

        configuration.AddInMemoryCollection(new Dictionary<String, String?> { [SecretProviderKey.ActiveModeKey] = mode });
        return configuration;
    }

    // A relative path is taken from the content root, like the appsettings files.
    private static String ResolvePath(ConfigurationManager configuration, String path)
    {
        if (Path.IsPathRooted(path))
        {
            return path;
        }

        String root = (configuration.GetFileProvider() as PhysicalFileProvider)?.Root ?? AppContext.BaseDirectory;
        return Path.GetFullPath(path, root);
    }
}
