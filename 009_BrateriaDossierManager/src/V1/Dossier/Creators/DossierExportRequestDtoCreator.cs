/*
 * Builds the Dossiers service's export request from a dossier-manager export request. Flags,
 * document selection and sort fields are copied one to one. The annotation position and column map
 * are converted by two injected creators. The class is registered with a scoped lifetime.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.DossierExport.Dto;
using Brateria.Dossiers.Contracts.V1.DossierExport.Enums;
using Brateria.Files.Contracts.V1.Document.Enums;
using Brateria.Files.Contracts.V1.File.Dto;

namespace Brateria.DossierManager.V1.Dossier.Creators;

[ScopedLifetime]
public class DossierExportRequestDtoCreator(
    ICreator<AnnotationPosition, DossierExportAnnotationPosition> annotationPositionCreator,
    ICreator<Dictionary<string, InventoryListColumnDefDto>, Dictionary<string, DossierExportColumnDefinitionDto>> columnMapCreator) : ICreator<CreateExportRequestDto, DossierExportRequestDto>
{
    /// <summary>
    /// The two nested creators are awaited one after the other while the object is initialised,
    /// annotation position first and then column map. FromWorkflow is copied as given, so the true
    /// value set on the workflow export path reaches the Dossiers request.
    /// </summary>
    public async ValueTask<DossierExportRequestDto> CreateAsync(CreateExportRequestDto source) =>
        new()
        {
            DossierId = source.DossierId,
            IncludeInventoryList = source.IncludeInventoryList,
            IncludeOriginalFiles = source.IncludeOriginalFiles,
            IncludeIntermediateFiles = source.IncludeIntermediateFiles,
            IncludeAnonymizedFiles = source.IncludeAnonymizedFiles,
            IncludeAnnotation = source.IncludeAnnotation,
            IncludePageNumbers = source.IncludePageNumbers,
            SelectedDocuments = source.SelectedDocuments,
            OrderByFieldName = source.OrderByFieldName,
            SortAscending = source.SortAscending,
            AnnotationPosition = await annotationPositionCreator.CreateAsync(source.AnnotationPosition),
            ColumnMap = await columnMapCreator.CreateAsync(source.ColumnMap),
            FromWorkflow = source.FromWorkflow,
            BlockZipParts = source.BlockZipParts,
            IncludeFilename = source.IncludeFilename,
        };
}
