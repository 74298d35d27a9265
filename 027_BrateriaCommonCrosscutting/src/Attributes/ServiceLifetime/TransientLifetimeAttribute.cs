namespace Brateria.Common.Crosscutting.Attributes.ServiceLifetime;

/// <summary>
/// Marks a class to be registered with a transient lifetime under every interface it implements, by the
/// assembly scans that look for this attribute. Pieces of one partial class may each carry it.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class TransientLifetimeAttribute : Attribute
{
}
