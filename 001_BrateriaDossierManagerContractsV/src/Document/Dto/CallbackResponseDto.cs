/*
 * Declares an empty record, so a callback reply carries no data.
 */
namespace Brateria.DossierManager.Contracts.V1.Document.Dto;

public record CallbackResponseDto;
