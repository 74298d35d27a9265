/*
 * Fixed Guid ids for the new and completed user statuses of dossiers and subsets.
 */
namespace Brateria.Settings.Domain.Constants;

public static class SystemSettingsConstants
{
    /// <summary>
    /// Each getter parses its string on every read, giving equal but fresh values.
    /// </summary>
    public static System.Guid DossierUserStatusNew => new("AEB07D8C-B24F-4F7B-B26B-2FAC2DDCCB67");
    public static System.Guid DossierUserStatusCompleted => new("900D9EE8-A9B7-4455-94B1-50EF5D777E34");

    public static System.Guid SubsetUserStatusNew => new("F52ED73C-0B29-49D7-8453-AB69FD103510");
    public static System.Guid SubsetUserStatusCompleted => new("079162DB-0CFE-4317-A0CD-C2B6AD4E8C98");
}
