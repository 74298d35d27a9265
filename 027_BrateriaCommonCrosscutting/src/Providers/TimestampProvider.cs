using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;

namespace Brateria.Common.Crosscutting.Providers;

/// <summary>
/// Reads the system clock. Registered by the API's scan of this assembly.
/// </summary>
[SingletonLifetime]
public sealed class TimestampProvider : ITimestampProvider
{
    public DateTime UtcNow => DateTime.UtcNow;
}
