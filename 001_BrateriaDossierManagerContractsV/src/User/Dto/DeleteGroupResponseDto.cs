namespace Brateria.DossierManager.Contracts.V1.User.Dto;

/// <summary>
/// DTO for a response from deleting a group.
/// </summary>
public record DeleteGroupResponseDto;
