/*
 * Empty result type for a dossier user status deletion; it carries no fields.
 */
namespace Brateria.Settings.Contracts.V1.Masterdata.Dto;

public record DeleteDossierUserStatusResponseDto;
