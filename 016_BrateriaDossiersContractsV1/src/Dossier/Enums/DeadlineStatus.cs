/*
 * Lists the three deadline states, implicitly numbered Expired 0, NearExpiry 1, WithinTerm 2.
 */
namespace Brateria.Dossiers.Contracts.V1.Dossier.Enums
{
    public enum DeadlineStatus
    {
        Expired,
        NearExpiry,
        WithinTerm
    }
}
