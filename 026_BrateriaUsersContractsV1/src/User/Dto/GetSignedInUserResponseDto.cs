/*
 * Describes the signed-in user: account and identity-provider ids, user name, and a set of boolean
 * flags. Every member is nullable, so a value absent from the JSON stays null. The Required
 * attributes then make DataAnnotations validation reject nulls in every member except the two
 * external ids.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.User.Dto
{
    public record GetSignedInUserResponseDto
    {
        [Required]
        [JsonPropertyName("userLoginAccountId")]
        public Guid? UserLoginAccountId { get; set; }

        /// <summary>
        /// ExternalUserId and ExternalTenantId have no Required attribute, so a null here passes
        /// validation and callers must allow for it.
        /// </summary>
        [JsonPropertyName("externalUserId")]
        public Guid? ExternalUserId { get; set; }

        [JsonPropertyName("externalTenantId")]
        public Guid? ExternalTenantId { get; set; }
    
        [Required]
        [JsonPropertyName("idPTenantId")]
        public Guid? IdPTenantId { get; set; }
    
        [Required]
        [JsonPropertyName("userName")]
        public string? UserName { get; set; }
    
        /// <summary>
        /// The flags are bool? so an omitted flag reads as null rather than silently becoming
        /// false.
        /// </summary>
        [Required]
        [JsonPropertyName("isGlobalAdmin")]
        public bool? IsGlobalAdmin { get; set; }
    
        [Required]
        [JsonPropertyName("isIdpTenantAdmin")]
        public bool? IsIdpTenantAdmin { get; set; } // is the user admin for _this_ specific tenant (also includes tenant that this tenant is virtualised for)

        [Required]
        [JsonPropertyName("isTenantAdministrator")]
        public bool? IsTenantAdministrator { get; set; }

        [Required]
        [JsonPropertyName("isTenantCoordinator")]
        public bool? IsTenantCoordinator { get; set; }

        [Required]
        [JsonPropertyName("isTenantHandler")]
        public bool? IsTenantHandler { get; set; }

        [Required]
        [JsonPropertyName("isReadOnly")]
        public bool? IsReadOnly { get; set; }
    }
}
