namespace Brateria.Settings.Contracts.V1.SystemFile.Enums;

/// <summary>
/// The kind of a system file sent with CreateSystemFileRequestDto. No caller names a value yet.
/// </summary>
public enum SystemFileType
{
}
