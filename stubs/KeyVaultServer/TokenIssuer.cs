// Stand-in for the App Service managed-identity token endpoint: hands out random bearer tokens for a
// resource and remembers them, so the vault can tell its own tokens from anything else. Not the vendor's code.

using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace Brateria.Stubs.KeyVaultServer;

public sealed class TokenIssuer(TimeProvider time, TimeSpan lifetime)
{
    private readonly ConcurrentDictionary<string, (string Resource, DateTimeOffset ExpiresOn)> _tokens = new(StringComparer.Ordinal);

    public (string Token, DateTimeOffset ExpiresOn) Issue(string resource)
    {
        var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        var expiresOn = time.GetUtcNow().Add(lifetime);
        _tokens[token] = (resource, expiresOn);
        return (token, expiresOn);
    }

    /// <summary>True when <paramref name="token"/> was issued here for <paramref name="resource"/> and has not expired.</summary>
    public bool IsValid(string token, string resource)
    {
        return _tokens.TryGetValue(token, out var issued)
               && string.Equals(issued.Resource.TrimEnd('/'), resource.TrimEnd('/'), StringComparison.OrdinalIgnoreCase)
               && issued.ExpiresOn > time.GetUtcNow();
    }
}
