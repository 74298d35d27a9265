/*
 * Tenant-defined dossier status with a display colour and a date flag, whose value is kept to 2 to
 * 40 characters on creation and update.
 */
namespace Brateria.Settings.Domain.Entities;

public class DossierUserStatus : Masterdata
{
    public const string SystemStatusEditValidationMessage = "Dossier user statuses that are of the system cannot be edited.";
    public const string WithDateResetValidationMessage = "Dossier user statuses that are already configured with a date cannot be reset to have no date.";
    public const string ValueLengthValidationMessage = "Dossier user statuses should have a value length between 2 and 40.";

    public DisplayType DisplayType { get; set; }
    public bool WithDate { get; set; }

    /// <summary>
    /// Checks length before building; Id and Key are both fresh random Guids, and the status is
    /// never a system one.
    /// </summary>
    public static DossierUserStatus Create(
        int tenantId,
        string value,
        bool isActive,
        bool withDate,
        DisplayType displayType)
    {
        EnsureValueLength(value);

        return new DossierUserStatus
        {
            Id = System.Guid.NewGuid(),
            TenantId = tenantId,
            Key = System.Guid.NewGuid(),
            Value = value,
            IsActive = isActive,
            WithDate = withDate,
            DisplayType = displayType,
            IsSystem = false
        };
    }

    public void Update(
        string value,
        bool isActive,
        bool withDate,
        DisplayType displayType
    )
    {
        // Checks run before any assignment, so a failed update leaves the status unchanged.
        if (IsSystem)
        {
            throw new System.InvalidOperationException(SystemStatusEditValidationMessage);
        }

        // WithDate may turn on but not off: true to false throws, false to true passes.
        if (WithDate && !withDate)
        {
            throw new System.InvalidOperationException(WithDateResetValidationMessage);
        }

        EnsureValueLength(value);

        Value = value;
        IsActive = isActive;
        WithDate = withDate;
        DisplayType = displayType;
    }

    private static void EnsureValueLength(string value)
    {
        // Counts raw characters without trimming: "a" throws, "ab" and " ab" pass, and a
        // 41-character value throws.
        if (value.Length is < 2 or > 40)
        {
            throw new System.InvalidOperationException(ValueLengthValidationMessage);
        }
    }
}
