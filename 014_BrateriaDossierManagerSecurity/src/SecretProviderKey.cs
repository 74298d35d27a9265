using System.Text;

namespace Brateria.DossierManager.Security;

/// <summary>
/// Well-known configuration keys for the secret provider, including the markers that record
/// which keys a provider loaded.
/// </summary>
public static class SecretProviderKey
{
    /// <summary>Configures which secret provider is used ("KeyVault" or "EncryptedFile").</summary>
    public const String ModeKey = "SecretProvider:Mode";

    /// <summary>
    /// Effective secret provider for the application or one of its service clients.
    /// </summary>
    public const String ActiveModeKey = "SecretProvider:ActiveMode";

    /// <summary>
    /// Configuration keys are case-insensitive, so markers are compared the same way as the keys
    /// they describe.
    /// </summary>
    public const String LoadedPrefix = "SecretProvider:Loaded:";

    /// <summary>
    /// Deterministic, configuration-path-safe representation of a key. Hex is used instead of
    /// simply replacing <c>':'</c> because some secret names use <c>'-'</c> as a real separator.
    /// </summary>
    public static String Marker(String key)
    {
        ArgumentNullException.ThrowIfNull(key);
        // Upper-case hex of the UTF-8 bytes, for example "Api:Key" becomes "4170693A4B6579". This
        // is colon-free, so the marker stays one configuration segment and distinct keys never
        // share a marker.
        return Convert.ToHexString(Encoding.UTF8.GetBytes(key));
    }

    /// <summary>Builds the marker key used to record which provider supplied a value.</summary>
    public static String LoadedMarker(String key) => LoadedPrefix + Marker(key);
}
