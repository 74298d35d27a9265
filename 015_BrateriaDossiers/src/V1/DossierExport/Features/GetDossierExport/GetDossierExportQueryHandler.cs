/*
 * Looks up one dossier export for the calling user's virtual tenant and turns it into a status
 * response. Handle reads the tenant from the authenticated claims and asks the repository for the
 * export scoped to that tenant. It maps the domain status to the contract status through the
 * injected creator and copies the stored fields across. A null result covers both a caller without
 * a virtual tenant and an export not found for that tenant, so a caller cannot tell the two apart.
 * The raw error text is returned as stored and also split into a list by ParseErrorMessages.
 */
using MediatR;
using Brateria.Core.Providers;
using Brateria.Dossiers.Contracts.V1.DossierExport.Dto;
using Brateria.Dossiers.Contracts.V1.DossierExport.Query;
using Brateria.Dossiers.Contracts.V1.DossierExport.Enums;
using DomainAbstractions = Brateria.Dossiers.Domain.Abstractions;
using Brateria.Common.Crosscutting.Interfaces;
using DomainDossierExportStatus = Brateria.Dossiers.Domain.Enums.DossierExportStatus;

namespace Brateria.Dossiers.V1.DossierExport.Features.GetDossierExport;

internal sealed class GetDossierExportQueryHandler : IRequestHandler<GetDossierExportQuery, GetDossierExportResponseDto>
{
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
    private readonly DomainAbstractions.IDossierExportRepository _dossierExportRepository;
    private readonly ICreator<DomainDossierExportStatus, DossierExportStatus> _statusCreator;

    public GetDossierExportQueryHandler(
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider,
        DomainAbstractions.IDossierExportRepository dossierExportRepository,
        ICreator<DomainDossierExportStatus, DossierExportStatus> statusCreator)
    {
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
        _dossierExportRepository = dossierExportRepository;
        _statusCreator = statusCreator;
    }

    public async Task<GetDossierExportResponseDto> Handle(GetDossierExportQuery request, CancellationToken cancellationToken)
    {
        var userClaims = _authenticatedCustomClaimsProvider.GetUserClaims();
        // A tenant-scoped lookup needs a tenant id, so the handler stops here without calling the
        // repository.
        if (userClaims.VirtualTenantId == null)
            return null;

        // The lookup is keyed by both tenant and export id, so an id that belongs to another
        // tenant gives null, the same as an unknown id.
        var export = await _dossierExportRepository.GetByIdForTenantAsync(
            userClaims.VirtualTenantId.Value, request.ExportId);
        if (export == null)
            return null;

        // Only Status goes through a conversion; the other fields are copied as stored, and
        // ErrorMessage is kept raw next to its parsed form.
        var response = new GetDossierExportResponseDto
        {
            ExportId = export.Id,
            DossierId = export.DossierId,
            Status = await _statusCreator.CreateAsync(export.Status),
            RequestedAt = export.RequestedAt,
            StartedAt = export.StartedAt,
            CompletedAt = export.CompletedAt,
            FailedAt = export.FailedAt,
            DownloadPath = export.DownloadPath,
            FileName = export.FileName,
            FileSize = export.FileSize,
            IsZipParts = export.IsZipParts,
            PartCount = export.PartCount,
            ErrorMessage = export.ErrorMessage,
            ErrorMessages = ParseErrorMessages(export.ErrorMessage)
        };

        return response;
    }

    /// <summary>
    /// Splits a combined error-message string on line breaks
    /// into a clean, deduplicated list of individual messages. Returns null when no messages are available.
    /// </summary>
    private static string[] ParseErrorMessages(string errorMessage)
    {
        if (string.IsNullOrWhiteSpace(errorMessage))
            return null;

        // Both Environment.NewLine and a bare "\n" are separators, so text with either line ending
        // splits, and Trim removes any leftover "\r". Example: "Timeout\r\n Timeout \nDisk full"
        // gives "Timeout" and "Disk full", because trimming makes the second entry a duplicate of
        // the first. The ordinal comparison is case-sensitive, so "Disk full" and "disk full"
        // would both stay.
        var messages = errorMessage
            .Split(new[] { Environment.NewLine, "\n" }, StringSplitOptions.RemoveEmptyEntries)
            .Select(message => message.Trim())
            .Where(message => !string.IsNullOrWhiteSpace(message))
            .Distinct(StringComparer.Ordinal)
            .ToArray();

        return messages.Length == 0 ? null : messages;
    }
}
