/*
 * Holds a collection of user records; Required fails validation only when Users is null, so an
 * empty collection passes.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.User.Dto
{
    public class GetUsersByIdsResponseDto
    {
        [Required]
        [JsonPropertyName("users")]
        public IEnumerable<UserResponseDto>? Users { get; set; }
    }
}
