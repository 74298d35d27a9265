namespace Brateria.Common.Crosscutting.Interfaces;

/// <summary>
/// The current time, in UTC.
/// </summary>
public interface ITimestampProvider
{
    DateTime UtcNow { get; }
}
