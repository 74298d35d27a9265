namespace Brateria.Common.Crosscutting.Attributes.ServiceLifetime;

/// <summary>
/// Marks a class to be registered with a scoped lifetime under every interface it implements, by the
/// assembly scans that look for this attribute. Pieces of one partial class may each carry it.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class ScopedLifetimeAttribute : Attribute
{
}
