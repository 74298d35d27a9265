namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

/// <summary>
/// Response DTO for deleting a page comment.
/// </summary>
public record DeletePageCommentResponseDto;
