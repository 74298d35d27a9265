/*
 * Builds relative download URLs for a tracked export, either one for the whole file or one per zip
 * part. Each URL carries its own token from the injected token service, which binds the export,
 * tenant, optional part, user and an expiry. Tokens are URL-escaped before they go into the query
 * string. A part's URL and its token use the same three-digit part id.
 */
using System.Globalization;
using Microsoft.Extensions.Options;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.DossierManager.Portal.Contracts.V1.Exports.Dto;
using Brateria.DossierManager.Portal.Core.Exports.Settings;
using Brateria.DossierManager.Portal.Core.Exports.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Exports.Services;

[ScopedLifetime]
internal sealed class TrackedExportDownloadUrlFactory : ITrackedExportDownloadUrlFactory
{
    private readonly ITrackedExportDownloadTokenService _tokenService;
    private readonly TrackedExportSettings _settings;

    public TrackedExportDownloadUrlFactory(ITrackedExportDownloadTokenService tokenService, IOptions<TrackedExportSettings> options)
    {
        _tokenService = tokenService;
        _settings = options.Value;
    }

    /// <summary>
    /// The whole-file token has a null PartId, which sets it apart from part tokens.
    /// </summary>
    public string CreateDownloadUrl(Guid exportId, Guid virtualTenantId, string? userId = null)
    {
        var qualifiedToken = CreateToken(exportId, virtualTenantId, partId: null, userId: userId);

        return $"/api/export/tracked/{exportId}/download?token={Uri.EscapeDataString(qualifiedToken)}";
    }

    public IReadOnlyCollection<TrackedDossierExportPartDownloadDto> CreatePartDownloadUrls(Guid exportId, Guid virtualTenantId, int partCount, string? userId = null)
    {
        // A negative partCount makes this List constructor throw ArgumentOutOfRangeException. Zero
        // gives an empty list.
        var partLinks = new List<TrackedDossierExportPartDownloadDto>(partCount);

        for (var part = 1; part <= partCount; part++)
        {
            // D3 pads with the invariant culture, so part 7 becomes 007 with file name .zip.007.
            // Past 999 the id just grows, for example to 1000.
            var partId = part.ToString("D3", CultureInfo.InvariantCulture);
            var qualifiedToken = CreateToken(exportId, virtualTenantId, partId: partId, userId: userId);
            partLinks.Add(new TrackedDossierExportPartDownloadDto
            {
                PartId = partId,
                FileName = ".zip." + partId,
                Url = $"/api/export/tracked/{exportId}/download/part/{partId}?token={Uri.EscapeDataString(qualifiedToken)}"
            });
        }

        return partLinks;
    }

    private string CreateToken(Guid exportId, Guid virtualTenantId, string? partId, string? userId)
    {
        // A zero or negative setting falls back to 12 hours, so 0 or -5 gives an expiry twelve
        // hours from now, while 24 gives 24. The expiry is read from the clock for each token
        // separately.
        var hoursValid = _settings.DownloadTokenLifetimeHours <= 0 ? 12 : _settings.DownloadTokenLifetimeHours;
        return _tokenService.CreateToken(new TrackedExportDownloadTokenPayloadViewModel
        {
            ExportId = exportId,
            VirtualTenantId = virtualTenantId,
            PartId = partId,
            UserId = userId,
            ExpiresAtUtc = DateTimeOffset.UtcNow.AddHours(hoursValid)
        });
    }
}
