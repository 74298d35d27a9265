/*
 * Request body that links one dossier, by numeric id, to several groups given by GUID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Group.Dto;

public class AssignGroupsToDossierRequestDto
{
    [Required]
    [JsonPropertyName("dossierId")]
    public int DossierId { get; set; }

    /// <summary>
    /// The JSON key is the singular groupExternalId even though it holds a list.
    /// </summary>
    [Required]
    [JsonPropertyName("groupExternalId")]
    public IEnumerable<Guid> GroupExternalIds { get; set; }
}
