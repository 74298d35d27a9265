/*
 * Empty record returned for an export-to-workflow request; it carries no data.
 */
namespace Brateria.DossierManager.Contracts.V1.Dossier.Dto;

public record ExportToWorkflowResponseDto;
