using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Brateria.Core.Providers;

/// <summary>
/// Provides functionality for generating hashes.
/// </summary>
public static class HashProvider
{
    /// <summary>
    /// Provides SHA256 hashing for the specified contents.
    /// </summary>
    /// <param name="stream">The input stream.</param>
    /// <returns>The hash.</returns>
    public static async Task<string> ProvideSha256HashAsync(Stream stream, CancellationToken cancellationToken)
    {
        using var sha = SHA256.Create();

        // Ensure the stream position is reset to the start
        stream.Position = 0;

        // Hashing starts at position 0, so the stream must be seekable, and it is left at its end
        // afterwards.
        var hashBytes = await sha.ComputeHashAsync(stream, cancellationToken);
        // 32 hash bytes become a 64-character string, two digits per byte with a leading zero, so
        // 0x0A becomes "0a".
        var sb = new StringBuilder();
        foreach (var b in hashBytes)
        {
            sb.Append(b.ToString("x2", new CultureInfo("nl-NL"))); // Lowercase hexadecimal
        }

        return sb.ToString();
    }
}
