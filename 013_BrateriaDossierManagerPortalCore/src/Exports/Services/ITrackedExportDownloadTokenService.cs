/*
 * Creates a string token from a download payload and validates a token back in Try style, giving
 * either the payload or an error message.
 */
using Brateria.DossierManager.Portal.Core.Exports.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Exports.Services;

public interface ITrackedExportDownloadTokenService
{
    string CreateToken(TrackedExportDownloadTokenPayloadViewModel payloadViewModel);
    bool TryValidateToken(string token, out TrackedExportDownloadTokenPayloadViewModel payload, out string err);
}
