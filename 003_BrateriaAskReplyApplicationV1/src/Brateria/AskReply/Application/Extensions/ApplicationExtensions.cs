/*
 * Wires the AskReply application layer into dependency injection from one assembly. MediatR finds
 * its request handlers there, and one Scrutor scan registers two groups of classes. The action
 * factory and the search query service are then added by hand.
 */
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Brateria.AskReply.Application.Abstractions;
using Brateria.AskReply.Application.Helpers;
using Brateria.AskReply.Application.V1.Actions;
using Brateria.AskReply.Application.V1.SearchQuery.Services;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;

namespace Brateria.AskReply.Application.Extensions;

public static class ApplicationExtensions
{
    /// <summary>
    /// Registers the handlers and the attribute-marked creators of the given assembly, its
    /// actions, the action factory and the search query service, all scoped.
    /// </summary>
    public static IServiceCollection InstallAskReplyApplication(this IServiceCollection services, Assembly assembly)
    {
        services.AddMediatR(configuration => configuration.RegisterServicesFromAssembly(assembly));

        // publicOnly: false lets the scan register internal classes too, such as the internal
        // sealed actions. Classes marked with the attribute are registered under every interface
        // they implement, and IAction classes only as IAction.
        services.Scan(scan => scan.FromAssemblies(assembly)
            .AddClasses(classes => classes.WithAttribute<ScopedLifetimeAttribute>(), publicOnly: false)
            .AsImplementedInterfaces()
            .WithScopedLifetime()
            .AddClasses(classes => classes.AssignableTo<IAction>(), publicOnly: false)
            .As<IAction>()
            .WithScopedLifetime());

        services.AddScoped<IActionFactory, ActionFactory>();
        services.AddScoped<ISearchQueryService, SearchQueryService>();

        return services;
    }
}
