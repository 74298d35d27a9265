using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using DataAnnotations = System.ComponentModel.DataAnnotations;

namespace Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;

/// <summary>
///     Solicitud para crear un proceso de reprocesamiento masivo.
/// </summary>
public record CreateProcessReprocessBulkRequestDto
{
    /// <summary>
    ///     Identificador del proyecto asociado al proceso.
    /// </summary>
    [JsonPropertyName("projectId")]
    [DataAnnotations.Required]
    public int? ProjectId { get; set; }

    /// <summary>
    ///     Identificador del titular asociado al proceso.
    /// </summary>
    [JsonPropertyName("accountId")]
    [DataAnnotations.Required]
    public int? AccountId { get; set; }

    /// <summary>
    ///     Identificador del flujo asociado al proceso.
    /// </summary>
    [DataAnnotations.Required]
    [JsonPropertyName("workflowId")]
    public int? WorkflowId { get; set; }

    /// <summary>
    ///     Identificador del expediente asociado al proceso.
    /// </summary>
    [DataAnnotations.Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }

    /// <summary>
    ///     Nombre del expediente padre.
    /// </summary>
    [DataAnnotations.Required]
    [JsonPropertyName("dossierName")]
    public string? DossierName { get; set; }

    /// <summary>
    ///     Identificador de sucursal.
    /// </summary>
    [DataAnnotations.Required]
    [JsonPropertyName("virtualTenantId")]
    public Guid? VirtualTenantId { get; set; }

    /// <summary>
    ///     Nombre del tenant asociado al proceso.
    /// </summary>
    [JsonPropertyName("accessLabel")]
    public string? AccessLabel { get; set; }

    /// <summary>
    ///     Identificador de la transacción.
    /// </summary>
    [JsonPropertyName("transactionId")]
    public Guid? TransactionId { get; set; }

    /// <summary>
    ///     primera prioridad
    /// </summary>
    [JsonPropertyName("priority")]
    public int? Priority { get; set; }

    /// <summary>
    ///     Identificador del agrupador de los remesamientos.
    /// </summary>
    [JsonPropertyName("groupId")]
    public Guid? GroupId { get; set; }

    /// <summary>
    ///     Información de los documentos a clasificar.
    /// </summary>
    [DataAnnotations.Required]
    [JsonPropertyName("documents")]
    public List<CreateProcessReprocessBulkDocumentDto>? Documents { get; set; }

    /// <summary>
    ///     Indica si se debe omitir la validación manual cuando el resultado sea válido.
    /// </summary>
    [JsonPropertyName("skipValidationWhenValid")]
    public bool SkipValidationWhenValid { get; set; }
}
