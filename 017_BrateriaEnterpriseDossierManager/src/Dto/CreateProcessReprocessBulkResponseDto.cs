using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using DataAnnotations = System.ComponentModel.DataAnnotations;

namespace Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;

/// <summary>
///     Respuesta que contiene la URL para la validación manual manejando el tipado estricto.
/// </summary>
public record CreateProcessReprocessBulkResponseDto
{
    /// <summary>
    ///     Enlace para la validación manual
    /// </summary>
    [DataAnnotations.Required]
    [JsonPropertyName("manualValidationUrl")]
    public Uri? ManualValidationUrl { get; set; }

    /// <summary>
    ///     Documentos que ingresaron al sistema y se ha creado un process para cada uno
    /// </summary>
    [DataAnnotations.Required]
    [JsonPropertyName("documentProcessIds")]
    public Dictionary<Guid, int?>? DocumentProcessIds { get; set; }
}
