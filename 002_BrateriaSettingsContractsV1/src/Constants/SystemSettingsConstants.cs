using System;

namespace Brateria.Settings.Contracts.V1.Constants;
/// <summary>
/// Each getter parses its literal again on every call, so the ids cannot be reassigned at runtime.
/// Editing a literal makes that name refer to a different status id.
/// </summary>
public static class SystemSettingsConstants
{
    /// <summary>
    /// System setting ids for dossier user statuses
    /// </summary>
    public static Guid DossierUserStatusNew { get { return new Guid("AEB07D8C-B24F-4F7B-B26B-2FAC2DDCCB67"); } }
    /// <summary>
    /// System setting ids for dossier user statuses
    /// </summary>
    public static Guid DossierUserStatusCompleted { get { return new Guid("900D9EE8-A9B7-4455-94B1-50EF5D777E34"); } }

    /// <summary>
    /// System setting ids for subset user statuses
    /// </summary>
    public static Guid SubsetUserStatusNew { get { return new Guid("F52ED73C-0B29-49D7-8453-AB69FD103510"); } }
    /// <summary>
    /// System setting ids for subset user statuses
    /// </summary>
    public static Guid SubsetUserStatusCompleted { get { return new Guid("079162DB-0CFE-4317-A0CD-C2B6AD4E8C98"); } }
}
