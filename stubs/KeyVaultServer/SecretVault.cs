// Stand-in for Azure Key Vault: the secrets it was sent, kept in memory with their versions. Not the vendor's code.

using System.Collections.Concurrent;

namespace Brateria.Stubs.KeyVaultServer;

public sealed record SecretVersion(
    string Name,
    string Version,
    string Value,
    string? ContentType,
    IReadOnlyDictionary<string, string>? Tags,
    bool Enabled,
    DateTimeOffset Created,
    DateTimeOffset Updated);

public sealed class SecretVault
{
    // Secret names are case-insensitive in a vault; each set adds a version and the last one is current.
    private readonly ConcurrentDictionary<string, List<SecretVersion>> _secrets = new(StringComparer.OrdinalIgnoreCase);

    public SecretVersion Set(string name, string value, string? contentType, IReadOnlyDictionary<string, string>? tags, bool? enabled)
    {
        var versions = _secrets.GetOrAdd(name, _ => []);
        lock (versions)
        {
            var now = DateTimeOffset.UtcNow;
            var version = new SecretVersion(
                versions.Count > 0 ? versions[0].Name : name,
                Guid.NewGuid().ToString("N"),
                value,
                contentType,
                tags,
                enabled ?? true,
                now,
                now);
            versions.Add(version);
            return version;
        }
    }

    /// <summary>The named version, or the current one when <paramref name="version"/> is empty; null when unknown.</summary>
    public SecretVersion? Get(string name, string? version)
    {
        if (!_secrets.TryGetValue(name, out var versions))
        {
            return null;
        }

        lock (versions)
        {
            if (string.IsNullOrEmpty(version))
            {
                return versions.Count > 0 ? versions[^1] : null;
            }

            return versions.FirstOrDefault(v => string.Equals(v.Version, version, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>The current version of every secret, in name order.</summary>
    public IReadOnlyList<SecretVersion> List()
    {
        var current = new List<SecretVersion>();
        foreach (var versions in _secrets.Values)
        {
            lock (versions)
            {
                if (versions.Count > 0)
                {
                    current.Add(versions[^1]);
                }
            }
        }

        return current.OrderBy(v => v.Name, StringComparer.OrdinalIgnoreCase).ToList();
    }
}
