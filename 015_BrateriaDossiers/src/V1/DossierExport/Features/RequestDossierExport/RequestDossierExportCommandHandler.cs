/*
 * Stores a new dossier export request for the caller's tenant. It checks the request and the
 * tenant claim, then finds the dossier within that tenant. It saves a queued export entity with
 * the chosen options and, if asked, publishes a notification with the new export id. The returned
 * id is the key that the processing handler queries by.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Providers;
using Brateria.Dossiers.Contracts.V1.DossierExport.Command;
using Brateria.Dossiers.Contracts.V1.DossierExport.Dto;
using Brateria.Dossiers.Contracts.V1.DossierExport.Notifications;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using DossierExportEntity = Brateria.Dossiers.Domain.Entities.DossierExport;

namespace Brateria.Dossiers.V1.DossierExport.Features.RequestDossierExport;

internal sealed class RequestDossierExportCommandHandler : IRequestHandler<RequestDossierExportCommand, RequestDossierExportResponseDto>
{
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
    private readonly IDossierRepository _dossierRepository;
    private readonly IDossierExportRepository _dossierExportRepository;
    private readonly IPublisher _publisher;
    private readonly ICreator<IEnumerable<Guid>, string> _selectedDocumentsCreator;
    private readonly ICreator<Dictionary<string, DossierExportColumnDefinitionDto>, string> _columnMapCreator;

    public RequestDossierExportCommandHandler(
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider,
        IDossierRepository dossierRepository,
        IDossierExportRepository dossierExportRepository,
        IPublisher publisher,
        ICreator<IEnumerable<Guid>, string> selectedDocumentsCreator,
        ICreator<Dictionary<string, DossierExportColumnDefinitionDto>, string> columnMapCreator)
    {
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
        _dossierRepository = dossierRepository;
        _dossierExportRepository = dossierExportRepository;
        _publisher = publisher;
        _selectedDocumentsCreator = selectedDocumentsCreator;
        _columnMapCreator = columnMapCreator;
    }

    public async Task<RequestDossierExportResponseDto> Handle(RequestDossierExportCommand request, CancellationToken cancellationToken)
    {
        if (request.Export == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Export));
        }

        // The tenant is taken from the signed-in user's claims, not from the request, so a dossier
        // can only be found within the caller's own tenant.
        var claims = _authenticatedCustomClaimsProvider.GetUserClaims();

        if (!claims.VirtualTenantId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(claims.VirtualTenantId));
        }

        // The lookup uses both the tenant and the dossier id, so a dossier from another tenant
        // gives the same not-found error as one that does not exist.
        var dossier = await _dossierRepository.GetDossierByIdAsync(claims.VirtualTenantId.Value, request.Export.DossierId) ?? throw new KeyNotFoundException($"Dossier with ID {request.Export.DossierId} was not found.");

        // Nullable include flags that are left unset become false. IncludeFilename, ordering,
        // FromWorkflow and BlockZipParts are copied as given. The selection and column map are
        // stored as strings through the creators, and the annotation position is stored as its
        // integer value.
        var exportEntity = new DossierExportEntity
        {
            Id = Guid.NewGuid(),
            DossierId = dossier.Id,
            TenantId = dossier.TenantId,
            Status = DossierExportStatus.Queued,
            RequestedAt = DateTime.UtcNow,

            IncludeInventoryList = request.Export.IncludeInventoryList ?? false,
            IncludeOriginalFiles = request.Export.IncludeOriginalFiles ?? false,
            IncludeIntermediateFiles = request.Export.IncludeIntermediateFiles ?? false,
            IncludeAnonymizedFiles = request.Export.IncludeAnonymizedFiles ?? false,
            IncludeAnnotation = request.Export.IncludeAnnotation ?? false,
            IncludePageNumbers = request.Export.IncludePageNumbers ?? false,
            IncludeFilename = request.Export.IncludeFilename,
            SelectedDocumentsJson = await _selectedDocumentsCreator.CreateAsync(request.Export.SelectedDocuments),
            OrderByFieldName = request.Export.OrderByFieldName,
            SortAscending = request.Export.SortAscending,
            AnnotationPosition = (int)request.Export.AnnotationPosition,
            ColumnMapJson = await _columnMapCreator.CreateAsync(request.Export.ColumnMap),
            FromWorkflow = request.Export.FromWorkflow,
            BlockZipParts = request.Export.BlockZipParts
        };

        // The entity is saved before the notification is published, so any handler of that
        // notification can already load the export by its id.
        await _dossierExportRepository.CreateAsync(exportEntity);

        // When this flag is false, the export is only stored and no notification is sent from
        // here.
        if (request.PublishRequestedNotification)
        {
            await _publisher.Publish(new DossierExportRequestedNotification { ExportId = exportEntity.Id }, cancellationToken);
        }

        // Uses the contract enum rather than the domain enum stored on the entity; both say
        // Queued.
        return new RequestDossierExportResponseDto
        {
            ExportId = exportEntity.Id,
            Status = Dossiers.Contracts.V1.DossierExport.Enums.DossierExportStatus.Queued,
        };
    }
}
