using Microsoft.Extensions.Configuration;

namespace Brateria.DossierManager.Security;

/// <summary>
/// Configuration source backed by a CMS (PKCS#7) encrypted JSON file. The file's contents are
/// projected into hierarchical <see cref="IConfiguration"/> keys, exactly like a normal JSON
/// configuration file.
/// </summary>
public sealed class BrateriaEncryptedFileConfigurationSource : IConfigurationSource
{
    /// <summary>Path to the encrypted secrets file.</summary>
    public String Path { get; set; } = String.Empty;

    /// <summary>
    /// Thumbprint of the certificate the file was encrypted for. The certificate is located by
    /// thumbprint and its private key accessed from the certificate store.
    /// </summary>
    public String CertificateThumbprint { get; set; } = String.Empty;

    /// <summary>Certificate store name (e.g. "My", "Root"). Defaults to the personal store.</summary>
    public String CertificateStoreName { get; set; } = "My";

    /// <summary>Certificate store location, either "LocalMachine" (default) or "CurrentUser".</summary>
    public String CertificateStoreLocation { get; set; } = "LocalMachine";

    /// <summary>
    /// The current application's name. When set, and a matching
    /// <c>Applications:{ApplicationPrefix}:*</c> subtree exists in the file, its values override
    /// the root-level defaults. This is how two services sharing a secrets file get their own
    /// <c>ApiKey</c>.
    /// </summary>
    public String ApplicationPrefix { get; set; } = String.Empty;

    /// <summary>
    /// A new provider is created on every build, and it reads this source's properties when Load
    /// runs, so later changes to the source are seen on reload.
    /// </summary>
    public IConfigurationProvider Build(IConfigurationBuilder builder)
    {
        return new BrateriaEncryptedFileConfigurationProvider(this);
    }
}
