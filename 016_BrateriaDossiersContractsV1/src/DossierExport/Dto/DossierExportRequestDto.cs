using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.DossierExport.Enums;

namespace Brateria.Dossiers.Contracts.V1.DossierExport.Dto;

/// <summary>
/// Full input payload for the dossier-export pipeline. Every flag is
/// required and mirrors the legacy Angular payload so the frontend drop-in
/// replacement does not need any conversion layer.
/// </summary>
/// <remarks>
/// <para>
/// Boolean include-flags are modelled as <c>bool?</c> to preserve the
/// previous FluentValidation behaviour where an explicit
/// <c>NotNull</c> rule rejected a missing or JSON-<c>null</c> value. Using
/// a non-nullable <c>bool</c> would cause ASP.NET Core to substitute
/// <c>default(bool)</c> (<c>false</c>) for an absent or null incoming
/// property, which would silently disable all the otherwise-required
/// includes and break the downstream export.
/// </para>
/// <para>
/// <see cref="FromWorkflow"/> mirrors the legacy <c>fromWorkflow</c> flag.
/// When <c>false</c>, MaatWerk document versions are resolved at the
/// current time as a best-effort point-in-time snapshot. When the MaatWerk
/// API exposes versioning in the future, the handler is expected to branch
/// on this flag and resolve historical versions instead — send callers
/// (workflow service, back-office tools, etc.) should start setting it
/// explicitly at that point so no behavioural change sneaks in silently.
/// </para>
/// <para>
/// <see cref="IncludeFilename"/> is derived server-side during condition
/// assembly: the request is written to MongoDB with a placeholder
/// <c>false</c>, the handler flips it to the current value of
/// <see cref="IncludeAnnotation"/> after loading the document, and the
/// three workflow condition activities read the reloaded value after the
/// external round-trip rather than the initial request snapshot. Set it
/// to <c>false</c> from any caller — it is overwritten on every export.
/// </para>
/// </remarks>
public record DossierExportRequestDto
{
    /// <summary>
    /// [Required] fails on null, so after validation passes, reading .Value on any include flag is
    /// sound.
    /// </summary>
    [Required]
    [JsonPropertyName("includeInventoryList")]
    public bool? IncludeInventoryList { get; init; }

    [Required]
    [JsonPropertyName("includeOriginalFiles")]
    public bool? IncludeOriginalFiles { get; init; }

    [Required]
    [JsonPropertyName("includeIntermediateFiles")]
    public bool? IncludeIntermediateFiles { get; init; }

    [Required]
    [JsonPropertyName("includeAnonymizedFiles")]
    public bool? IncludeAnonymizedFiles { get; init; }

    [Required]
    [JsonPropertyName("includeAnnotation")]
    public bool? IncludeAnnotation { get; init; }

    [Required]
    [JsonPropertyName("includePageNumbers")]
    public bool? IncludePageNumbers { get; init; }

    /// <summary>
    /// Only an absent property keeps the empty default. An explicit JSON null replaces it with
    /// null.
    /// </summary>
    [JsonPropertyName("selectedDocuments")]
    public IEnumerable<Guid> SelectedDocuments { get; init; } = [];

    /// <summary>
    /// A non-nullable int is never null, so this check always passes. A missing dossierId binds as
    /// 0.
    /// </summary>
    [Required]
    [JsonPropertyName("dossierId")]
    public int DossierId { get; init; }

    [JsonPropertyName("orderByFieldName")]
    public string? OrderByFieldName { get; init; }

    /// <summary>
    /// [Required] cannot fail on a bool. A missing value keeps the true default, and only an
    /// explicit false reverses the sort.
    /// </summary>
    [Required]
    [JsonPropertyName("sortAscending")]
    public bool SortAscending { get; init; } = true;

    /// <summary>
    /// A missing annotationPosition keeps TopLeft.
    /// </summary>
    [JsonPropertyName("annotationPosition")]
    public DossierExportAnnotationPosition AnnotationPosition { get; init; } = DossierExportAnnotationPosition.TopLeft;

    /// <summary>
    /// A missing columnMap yields an empty dictionary, but an explicit JSON null yields null. Keys
    /// are free-form strings and are not checked against the inventory fields.
    /// </summary>
    [JsonPropertyName("columnMap")]
    public Dictionary<string, DossierExportColumnDefinitionDto> ColumnMap { get; init; } = new();

    /// <summary>
    /// Whether the caller is a workflow service. Defaults to <c>false</c> so
    /// normal user-initiated exports use the current date to resolve
    /// maatwerk document versions.
    /// </summary>
    [JsonPropertyName("fromWorkflow")]
    public bool FromWorkflow { get; init; }

    /// <summary>
    /// When <c>true</c> the first (manifest) record-packager envelope is
    /// capped at a single zip part, because the dossier is expected to fit
    /// in one part. When <c>false</c> record-packager packs as many files
    /// per part as the size cap allows. Subsequent envelopes (file bytes +
    /// per-part uploadfinished) always use <c>false</c> here.
    /// </summary>
    [JsonPropertyName("blockZipParts")]
    public bool BlockZipParts { get; init; }

    /// <summary>
    /// Derived: set to <see cref="IncludeAnnotation"/>'s value during the
    /// initial condition assembly, then reloaded from the canonical request
    /// document by each blocked workflow condition activity so the
    /// post-round-trip filename flag reflects the document Mongo actually
    /// holds. A stored <c>false</c> at request creation is overwritten by
    /// the handler before any condition acts on it.
    /// </summary>
    [JsonPropertyName("includeFilename")]
    public bool IncludeFilename { get; set; }
}
