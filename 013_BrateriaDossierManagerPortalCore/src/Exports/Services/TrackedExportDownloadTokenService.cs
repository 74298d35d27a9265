/*
 * Issues and checks opaque download tokens. A payload view model is serialized to JSON, encrypted
 * with ASP.NET Core Data Protection under a fixed purpose, and Base64Url-encoded so it can travel
 * in a URL. Validation reverses these steps and rejects tokens that are blank, cannot be decoded
 * or decrypted, deserialize to null, or have expired, returning a short error text. A token
 * validates only under the same purpose and key ring that created it.
 */
using System.Text;
using System.Text.Json;

using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.WebUtilities;

using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.DossierManager.Portal.Core.Exports.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Exports.Services;

[SingletonLifetime]
internal sealed class TrackedExportDownloadTokenService : ITrackedExportDownloadTokenService
{
    /// <summary>
    /// Changing this purpose string makes every outstanding token undecryptable.
    /// </summary>
    private const string ProtectorPurpose = "TrackedExportDownloadToken";
    private readonly IDataProtector _protector;

    public TrackedExportDownloadTokenService(
        IDataProtectionProvider dataProtectionProvider)
    {
        _protector = dataProtectionProvider.CreateProtector(ProtectorPurpose);
    }

    /// <inheritdoc />
    public string CreateToken(TrackedExportDownloadTokenPayloadViewModel payloadViewModel)
    {
        var payloadJson = JsonSerializer.Serialize(payloadViewModel);
        var protectedPayload = _protector.Protect(payloadJson);
        // Protect already returns text, and re-encoding its UTF-8 bytes as Base64Url makes the
        // token URL-safe.
        return WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(protectedPayload));
    }

    /// <inheritdoc />
    public bool TryValidateToken(string token, out TrackedExportDownloadTokenPayloadViewModel? payload, out string? error)
    {
        payload = null;
        error = null;

        if (string.IsNullOrWhiteSpace(token))
        {
            error = "Token is missing.";
            return false;
        }

        try
        {
            var protectedBytes = WebEncoders.Base64UrlDecode(token);
            var protectedPayload = Encoding.UTF8.GetString(protectedBytes);
            var payloadJson = _protector.Unprotect(protectedPayload);

            payload = JsonSerializer.Deserialize<TrackedExportDownloadTokenPayloadViewModel>(payloadJson);
            if (payload is null)
            {
                error = "Token payload is invalid.";
                return false;
            }

            // The check is inclusive, so a token expiring exactly now is rejected.
            if (payload.ExpiresAtUtc <= DateTimeOffset.UtcNow)
            {
                error = "Token has expired.";
                // Clearing payload means the out value is null whenever the method returns false.
                payload = null;
                return false;
            }

            return true;
        }
        catch
        {
            // Any decode, decryption or JSON failure is reported with this single generic message.
            error = "Token is invalid.";
            payload = null;
            return false;
        }
    }
}
