using System.Reflection;
using FluentValidation;
using Microsoft.Extensions.DependencyInjection;
using Brateria.Common.Crosscutting.Interfaces;

namespace Brateria.Settings.Application.Extensions;

public static class SettingsApplicationServiceCollectionExtensions
{
    /// <summary>
    /// Registers the handlers, validators and creators of the given assembly; its classes are
    /// internal, so the scans include non-public types.
    /// </summary>
    public static IServiceCollection InstallSettingsApplication(this IServiceCollection services, Assembly assembly)
    {
        services.AddMediatR(configuration => configuration.RegisterServicesFromAssembly(assembly));

        services.AddValidatorsFromAssembly(assembly, ServiceLifetime.Scoped, includeInternalTypes: true);

        services.Scan(scan => scan.FromAssemblies(assembly)
            .AddClasses(classes => classes.AssignableTo(typeof(ICreator<,>)), publicOnly: false)
            .AsImplementedInterfaces()
            .WithScopedLifetime());

        return services;
    }
}
