/*
 * An empty answer: it carries no data, only the reply itself.
 */
namespace Brateria.Users.Contracts.V1.User.Dto;

public record SetUserLoginAccountResponseDto;
