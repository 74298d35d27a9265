/*
 * Answer to creating or updating an unpack-documents workflow: the workflow's Guid id, as JSON
 * "id".
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Settings.Contracts.V1.Workflow.Dto;

public record CreateOrUpdateUnpackDocumentsWorkflowResponseDto
{
    [Required, JsonPropertyName("id")]
    public Guid Id { get; set; }
}
