/*
 * Record holding an export's identity and status together with its build options (which file kinds
 * to include, annotation, page-number and filename settings, the document selection, the sort
 * order and the column map) and the resulting download details, file size and any error message.
 */
using Brateria.Dossiers.Contracts.V1.DossierExport.Enums;
using System;
using System.Collections.Generic;

namespace Brateria.Dossiers.Contracts.V1.DossierExport.Dto;

public record GetDossierExportProcessingResponseDto
{
    public Guid ExportId { get; init; }
    public Guid TenantExternalId { get; init; }
    public int DossierId { get; init; }
    public DossierExportStatus Status { get; init; }
    public bool IncludeInventoryList { get; init; }
    public bool IncludeOriginalFiles { get; init; }
    public bool IncludeIntermediateFiles { get; init; }
    public bool IncludeAnonymizedFiles { get; init; }
    public bool IncludeAnnotation { get; init; }
    public bool IncludePageNumbers { get; init; }
    public bool IncludeFilename { get; init; }
    public IReadOnlyCollection<Guid>? SelectedDocuments { get; init; }
    public string? OrderByFieldName { get; init; }
    public bool SortAscending { get; init; }
    public DossierExportAnnotationPosition AnnotationPosition { get; init; }
    /// <summary>
    /// Record equality compares this dictionary and SelectedDocuments by reference, so two DTOs
    /// built with separate but identical collections are not equal; init only fixes the reference,
    /// and the dictionary's entries can still be changed.
    /// </summary>
    public Dictionary<string, DossierExportColumnDefinitionDto>? ColumnMap { get; init; }
    public bool FromWorkflow { get; init; }
    public bool BlockZipParts { get; init; }
    public string? DownloadPath { get; init; }
    public string? FileName { get; init; }
    public long? FileSize { get; init; }
    public bool IsZipParts { get; init; }
    public int? PartCount { get; init; }
    public string? ErrorMessage { get; init; }
}
