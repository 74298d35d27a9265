using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Scrutor;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;

namespace Brateria.DossierManager.Portal.Extensions;

/// <summary>
/// Extension methods for IServiceCollection to automatically register services
/// based on lifetime attributes.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers all classes with lifetime attributes from the specified assembly.
    /// </summary>
    public static void AddClassesWithLifetimeAttribute(
        this IServiceCollection services,
        Assembly assembly)
    {
        // Each marked class is registered under every interface it implements, with the lifetime
        // its attribute names. A class that implements no interface gets no registration. A class
        // carrying several attributes is registered once per attribute.
        services.Scan(scan => scan
            .FromAssemblies(assembly)
            .AddClasses(classes => classes
                .WithAttribute<SingletonLifetimeAttribute>(), publicOnly: false
            ).AsImplementedInterfaces().WithSingletonLifetime()
            .AddClasses(classes => classes
                .WithAttribute<ScopedLifetimeAttribute>(), publicOnly: false
            ).AsImplementedInterfaces().WithScopedLifetime()
            .AddClasses(classes => classes
                .WithAttribute<TransientLifetimeAttribute>(), publicOnly: false
            ).AsImplementedInterfaces().WithTransientLifetime());
    }
}
