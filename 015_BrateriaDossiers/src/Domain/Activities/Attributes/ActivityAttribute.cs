/*
 * Marks a class as the payload for one activity type and version, which ActivityRegistry reads
 * when scanning the assembly.
 */
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.Domain.Activities.Attributes;

[AttributeUsage(AttributeTargets.Class)]
public class ActivityAttribute : Attribute
{
    public DocumentActivityType Type { get; }
    public int Version { get; }

    public ActivityAttribute(DocumentActivityType type, int version)
    {
        Type = type;
        Version = version;
    }
}
