/*
 * Empty response type for SetMetricCommand; it holds no fields.
 */
namespace Brateria.Dossiers.Contracts.V1.Metrics.Dto;

public class SetMetricResponseDto { }
