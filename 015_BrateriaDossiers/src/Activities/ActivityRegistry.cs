/*
 * Finds every class in the given assembly that carries ActivityAttribute and indexes it both ways,
 * from an activity type and version pair to the class and back. Both lookups throw
 * KeyNotFoundException for a key that was never registered.
 */
using System.Reflection;
using Brateria.Dossiers.Domain.Activities.Attributes;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.Activities;

public class ActivityRegistry
{
    private readonly Dictionary<(DocumentActivityType Type, int Version), Type> _map = new();
    private readonly Dictionary<Type, (DocumentActivityType type, int version)> _reverse = new();
    public ActivityRegistry(Assembly assembly)
    {
        foreach (var t in assembly.GetTypes())
        {
            var attr = t.GetCustomAttribute<ActivityAttribute>();
            if (attr is null) continue;
            // If two classes declare the same type and version, the one scanned last replaces the
            // earlier in _map, while _reverse keeps both.
            _map[(attr.Type, attr.Version)] = t;
            _reverse[t] = (attr.Type, attr.Version);
        }
    }

    public Type ResolveType(DocumentActivityType type, int version) => _map[(type, version)];

    public (DocumentActivityType type, int version) ResolveInfo(Type payloadType) => _reverse[payloadType];
}
