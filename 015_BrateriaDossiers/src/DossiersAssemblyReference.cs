using System.Reflection;

namespace Brateria.Dossiers;

/// <summary>
/// Points at this assembly, for scans over its types (such as the activity payload registry).
/// </summary>
public static class DossiersAssemblyReference
{
    public static readonly Assembly Assembly = typeof(DossiersAssemblyReference).Assembly;
}
