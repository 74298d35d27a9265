namespace Brateria.Dossiers.Contracts.V1.Emails.Dto;

/// <summary>
/// An empty answer: the e-mail was stored, or skipped for a document removed by deduplication.
/// </summary>
public record CreateEmailResponseDto;
