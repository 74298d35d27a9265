/*
 * Request body that names the dossier user status to delete by its identifier, serialized as "id".
 */
using System;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Dto;

public class DeleteDossierUserStatusRequestDto
{
    [Required]
    [JsonPropertyName("id")]
    public Guid Id { get; set; }
}
