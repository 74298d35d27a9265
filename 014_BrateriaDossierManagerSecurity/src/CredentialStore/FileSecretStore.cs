using System.Text.Json;

using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Configuration;

namespace Brateria.DossierManager.Security.CredentialStore;

/// <summary>
/// Local credential store kept in the user's profile folder: one JSON file per application maps
/// each secret name to its value encrypted with ASP.NET Core Data Protection. The Data Protection
/// key ring is kept in a "keys" folder beside the files, so values written by one process (the
/// secrets tool) are read by another (the API).
/// </summary>
public sealed class FileSecretStore : ISecretStore
{
    /// <summary>Optional folder of the store; by default a folder in the user's application data.</summary>
    public const String PathKey = "SecretProvider:CredentialStore:Path";

    private const String KeysFolder = "keys";
    private const String ProtectionPurpose = "Brateria.DossierManager.Security.CredentialStore";

    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private readonly String _directory;
    private readonly String _storeFile;
    private readonly Lazy<IDataProtector> _protector;
    private readonly Object _sync = new();

    public FileSecretStore(IConfiguration configuration, String applicationPrefix)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentException.ThrowIfNullOrEmpty(applicationPrefix);

        _directory = ResolveDirectory(configuration[PathKey]);
        _storeFile = _directory.Length == 0 ? String.Empty : Path.Combine(_directory, applicationPrefix + ".secrets.json");
        // Each application gets its own protector purpose, so a value copied into another
        // application's file cannot be decrypted there.
        _protector = new(() => DataProtectionProvider
            .Create(new DirectoryInfo(Path.Combine(_directory, KeysFolder)), builder => builder.SetApplicationName(ProtectionPurpose))
            .CreateProtector(ProtectionPurpose, applicationPrefix));
    }

    /// <summary>The store is available once its file exists; before the first secret is stored there is nothing to read.</summary>
    public Boolean IsAvailable => _storeFile.Length != 0 && File.Exists(_storeFile);

    public String? GetSecret(String key)
    {
        ArgumentException.ThrowIfNullOrEmpty(key);

        lock (_sync)
        {
            return ReadEntries().TryGetValue(key, out String? protectedValue)
                ? _protector.Value.Unprotect(protectedValue)
                : null;
        }
    }

    public void StoreSecret(String key, String secret)
    {
        ArgumentException.ThrowIfNullOrEmpty(key);
        ArgumentNullException.ThrowIfNull(secret);
        RequireLocation();

        lock (_sync)
        {
            Dictionary<String, String> entries = ReadEntries();
            entries[key] = _protector.Value.Protect(secret);
            WriteEntries(entries);
        }
    }

    public void RemoveSecret(String key)
    {
        ArgumentException.ThrowIfNullOrEmpty(key);

        lock (_sync)
        {
            Dictionary<String, String> entries = ReadEntries();
            if (entries.Remove(key))
            {
                WriteEntries(entries);
            }
        }
    }

    public IReadOnlyCollection<String> ListSecrets()
    {
        lock (_sync)
        {
            return ReadEntries().Keys.Order(StringComparer.OrdinalIgnoreCase).ToList();
        }
    }

    private static String ResolveDirectory(String? configured)
    {
        if (!String.IsNullOrWhiteSpace(configured))
        {
            return Path.GetFullPath(configured);
        }

        // Not verified, so a profile whose application-data folder does not exist yet still gets
        // the store (created on the first write). Empty when the user has no profile at all (e.g.
        // a service account without HOME); the store is then unavailable unless a path is set.
        String applicationData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);
        return applicationData.Length == 0
            ? String.Empty
            : Path.Combine(applicationData, "Brateria", "CredentialStore");
    }

    private void RequireLocation()
    {
        if (_storeFile.Length == 0)
        {
            throw new InvalidOperationException($"The local credential store has no location: the user has no profile folder. Set '{PathKey}'.");
        }
    }

    // Secret names are compared like configuration keys, case-insensitively.
    private Dictionary<String, String> ReadEntries()
    {
        if (!IsAvailable)
        {
            return new(StringComparer.OrdinalIgnoreCase);
        }

        using FileStream stream = File.OpenRead(_storeFile);
        Dictionary<String, String>? entries = JsonSerializer.Deserialize<Dictionary<String, String>>(stream);
        return new(entries ?? [], StringComparer.OrdinalIgnoreCase);
    }

    private void WriteEntries(Dictionary<String, String> entries)
    {
        Directory.CreateDirectory(_directory);

        // Written to a temporary file first and moved over the store, so a reader never sees a
        // half-written file.
        String temporaryFile = _storeFile + ".tmp";
        File.WriteAllText(temporaryFile, JsonSerializer.Serialize(entries, JsonOptions));
        File.Move(temporaryFile, _storeFile, overwrite: true);
    }
}
