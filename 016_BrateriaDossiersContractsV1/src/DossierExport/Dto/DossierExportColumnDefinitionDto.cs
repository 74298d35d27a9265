using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.DossierExport.Enums;

namespace Brateria.Dossiers.Contracts.V1.DossierExport.Dto;

/// <summary>
/// Describes how an inventory-list column should be laid out in the exported
/// Excel file. Mirrors the legacy Angular shape `{ propertyName, headerName }`.
/// </summary>
public record DossierExportColumnDefinitionDto
{
    /// <summary>
    /// Because the member is C# required, System.Text.Json rejects a payload without propertyName
    /// before validation runs. [Required] never fails on an enum value.
    /// </summary>
    [Required]
    [JsonPropertyName("propertyName")]
    public required DossierExportInventoryListField PropertyName { get; init; }

    /// <summary>
    /// An explicit JSON null passes the required-member check but fails [Required], which also
    /// rejects empty and whitespace-only header names.
    /// </summary>
    [Required]
    [JsonPropertyName("headerName")]
    public required string HeaderName { get; init; }
}
