using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.Json;

namespace Brateria.DossierManager.Security;

/// <summary>
/// Configuration provider that decrypts a CMS (PKCS#7) encrypted JSON secrets file and projects
/// its contents as hierarchical configuration keys.
///
/// The CMS payload is encrypted for a certificate whose private key is read from the configured
/// certificate store.
/// </summary>
/// <remarks>Requires Windows: decryption is performed through the certificate store.</remarks>
public sealed class BrateriaEncryptedFileConfigurationProvider(BrateriaEncryptedFileConfigurationSource source) : ConfigurationProvider
{
    /// <summary>
    /// Section holding per-application overrides, keyed by application prefix. Its keys are not
    /// projected as they are; only the current application's subtree is promoted to the root.
    /// </summary>
    private const String ApplicationsSection = "Applications";

    private readonly BrateriaEncryptedFileConfigurationSource _source = source ?? throw new ArgumentNullException(nameof(source));

    public override void Load()
    {
        if (!File.Exists(_source.Path))
        {
            throw new InvalidOperationException($"Encrypted secrets file '{_source.Path}' was not found.");
        };

        Byte[] cms = DecodeCmsPayload(File.ReadAllBytes(_source.Path));
        String json = DecryptToJson(cms);

        Data = ProjectJson(json);
    }

    /// <summary>
    /// An encrypted secrets file may hold a binary CMS envelope, a PEM-armoured envelope or the
    /// envelope as Base64 text. Contents made only of printable ASCII characters are treated as
    /// text: a PEM body or Base64 text is decoded, anything else is returned unchanged.
    /// </summary>
    internal static Byte[] DecodeCmsPayload(Byte[] raw)
    {
        ArgumentNullException.ThrowIfNull(raw);

        // Any byte outside tab, LF, CR and 0x20–0x7E marks the file as binary, and the bytes are
        // passed to CMS decoding unchanged.
        String? text = TryGetAsciiText(raw);
        if (text is null)
        {
            return raw;
        }

        String trimmed = text.Trim();
        if (trimmed.StartsWith("-----BEGIN", StringComparison.Ordinal))
        {
            // Only the first PEM block is effectively usable: every non-dash line is concatenated,
            // so a file with two blocks yields one joined Base64 string.
            return Convert.FromBase64String(ExtractPemBody(trimmed));
        }

        // Text that is neither PEM nor valid Base64 falls back to the raw bytes, so a bad file
        // fails later in CMS decoding rather than here.
        return TryDecodeBase64(trimmed) ?? raw;
    }

    private String DecryptToJson(Byte[] cms)
    {
        if (!OperatingSystem.IsWindows())
        {
            throw new PlatformNotSupportedException("The EncryptedFile secret provider requires Windows (CMS decryption via the certificate store).");
        };

        using X509Certificate2 certificate = FindCertificate();

        try
        {
            EnvelopedCms envelope = new();
            envelope.Decode(cms);
            envelope.Decrypt(new X509Certificate2Collection(certificate));
            return Encoding.UTF8.GetString(envelope.ContentInfo.Content);
        }
        catch (CryptographicException ex)
        {
            // Only cryptographic failures are wrapped; a missing certificate fails earlier with
            // its own message.
            throw new InvalidOperationException($"Failed to decrypt '{_source.Path}' with certificate '{_source.CertificateThumbprint}'.", ex);
        }
    }

    private X509Certificate2 FindCertificate()
    {
        // Parsed case-insensitively, so "localmachine" and "CurrentUser" both work; an unknown
        // name throws ArgumentException, not the provider's InvalidOperationException.
        StoreLocation location = Enum.Parse<StoreLocation>(_source.CertificateStoreLocation, true);
        using X509Store store = new X509Store(_source.CertificateStoreName, location);
        // OpenExistingOnly makes a misspelled store name fail instead of creating an empty store.
        store.Open(OpenFlags.OpenExistingOnly);

        String normalizedThumbprint = NormalizeThumbprint(_source.CertificateThumbprint);
        // Thumbprints pasted with spaces, colons or lowercase hex match after normalisation, e.g.
        // "ab:cd" becomes "ABCD". Expired certificates are also found, because validOnly is false.
        X509Certificate2Collection matches = store.Certificates.Find(X509FindType.FindByThumbprint, normalizedThumbprint, false);

        X509Certificate2? selected = null;
        // The first match with a private key is kept and every other match is disposed, so only
        // the returned certificate stays open for the caller to dispose.
        foreach (X509Certificate2 candidate in matches)
        {
            if (selected is null && candidate.HasPrivateKey)
            {
                selected = candidate;
            }
            else
            {
                candidate.Dispose();
            }
        }

        if (selected is null)
        {
            throw new InvalidOperationException($"Certificate '{_source.CertificateThumbprint}' with an accessible private key was not found in {location}/{_source.CertificateStoreName}.");
        }

        return selected;
    }

    private Dictionary<String, String?> ProjectJson(String json)
    {
        using MemoryStream stream = new(Encoding.UTF8.GetBytes(json));
        IConfigurationRoot parsed = new ConfigurationBuilder()
            .AddJsonStream(stream)
            .Build();

        Dictionary<String, String?> result = new(StringComparer.OrdinalIgnoreCase);
        // Root keys are copied first so the application overrides applied next replace them rather
        // than being replaced.
        foreach (KeyValuePair<String, String?> entry in parsed.AsEnumerable())
        {
            // Section entries carry null values and are skipped.
            if (entry.Value is not null && !IsApplicationsKey(entry.Key))
            {
                result[entry.Key] = entry.Value;
            }
        }

        ApplyApplicationScopedOverrides(parsed, result);
        // Markers are stamped last so promoted keys get markers too; markers are never added for
        // the skipped Applications keys.
        StampLoadedMarkers(result);

        return result;
    }

    /// <summary>
    /// Promotes the <c>Applications:{appPrefix}:*</c> subtree into the root configuration, so an
    /// application can override any plain key with a specialised value. Because the application
    /// prefix keeps the per-application keys collision free, two applications sharing one secrets
    /// file cannot override each other's entries.
    /// </summary>
    private void ApplyApplicationScopedOverrides(IConfigurationRoot parsed, Dictionary<String, String?> result)
    {
        if (String.IsNullOrEmpty(_source.ApplicationPrefix))
        {
            return;
        }

        String prefix = ApplicationsSection + ":" + _source.ApplicationPrefix + ":";
        foreach (KeyValuePair<String, String?> entry in parsed.AsEnumerable())
        {
            if (entry.Value is not null && entry.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                String promoted = entry.Key[prefix.Length..];
                // A leaf stored directly at "Applications:{prefix}" has an empty remainder and is
                // ignored.
                if (promoted.Length != 0)
                {
                    result[promoted] = entry.Value;
                }
            }
        }
    }

    // Every projected key gets a loaded marker, so secret resolution can tell which values
    // came from the encrypted file.
    private static void StampLoadedMarkers(Dictionary<String, String?> result)
    {
        // ToList snapshots the keys first because adding markers while enumerating the dictionary
        // would throw.
        foreach (KeyValuePair<String, String?> marker in result.Keys
            .Select(key => new KeyValuePair<String, String?>(SecretProviderKey.LoadedMarker(key), "true"))
            .ToList())
        {
            result[marker.Key] = marker.Value;
        }
    }

    private static Boolean IsApplicationsKey(String key) =>
        key.Equals(ApplicationsSection, StringComparison.OrdinalIgnoreCase) ||
        key.StartsWith("Applications:", StringComparison.OrdinalIgnoreCase);

    private static String NormalizeThumbprint(String thumbprint)
    {
        if (String.IsNullOrEmpty(thumbprint))
        {
            return String.Empty;
        }

        StringBuilder sb = new(thumbprint.Length);
        foreach (Char c in thumbprint)
        {
            // Every non-hex character is dropped, including invisible characters that often come
            // with a thumbprint copied from the certificate dialog.
            if (Uri.IsHexDigit(c))
            {
                sb.Append(Char.ToUpperInvariant(c));
            }
        }
        return sb.ToString();
    }

    private static String? TryGetAsciiText(Byte[] raw)
    {
        foreach (Byte b in raw)
        {
            Boolean isTextByte = b is >= 0x20 and <= 0x7E or 0x09 or 0x0A or 0x0D;
            if (!isTextByte)
            {
                return null;
            }
        }

        return Encoding.ASCII.GetString(raw);
    }

    private static String ExtractPemBody(String pem)
    {
        StringBuilder sb = new(pem.Length);
        foreach (String line in pem.Split('\n'))
        {
            String trimmed = line.Trim();
            if (trimmed.Length != 0 && !trimmed.StartsWith("-----", StringComparison.Ordinal))
            {
                sb.Append(trimmed);
            }
        }
        return sb.ToString();
    }

    private static Byte[]? TryDecodeBase64(String text)
    {
        String compact = new(text.Where(c => !Char.IsWhiteSpace(c)).ToArray());
        // Whitespace is removed before the length check, so wrapped Base64 is accepted; lengths
        // not divisible by 4 are rejected without trying to decode.
        if (compact.Length == 0 || compact.Length % 4 != 0)
        {
            return null;
        }

        try
        {
            return Convert.FromBase64String(compact);
        }
        catch (FormatException)
        {
            return null;
        }
    }
}
