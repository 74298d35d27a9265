/*
 * Reply body for creating an anonymize workflow, holding one Guid serialized as "id".
 */
using System;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Brateria.Settings.Contracts.V1.Workflow.Dto;

public record CreateAnonymizeWorkflowResponseDto
{
    [Required]
    [JsonPropertyName("id")]
    public Guid Id {get;set;}
}
