/*
 * Names the user to remove; UserId is Guid.Empty when unset.
 */
using System;

namespace Brateria.Users.Contracts.V1.User.Dto
{
    public record RemoveUserFromTenantRequestDto
    {
        public Guid UserId { get; set; }
    }
}
