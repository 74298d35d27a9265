/*
 * Three workflow identifiers of a dossier: account, project and workflow. As plain ints, each
 * reads 0 when it is not set.
 */
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Dto;

public record GetDossierWorkflowInformationResponseDto
{
    [JsonPropertyName("accountId")]
    public int AccountId { get; set; }

    [JsonPropertyName("projectId")]
    public int ProjectId { get; set; }

    [JsonPropertyName("workflowId")]
    public int WorkflowId { get; set; }
}
