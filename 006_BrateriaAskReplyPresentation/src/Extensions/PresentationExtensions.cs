/*
 * Registers the two MediatR-backed search facades with the dependency injection container, scoped
 * so each scope resolves its own instance.
 */
using Microsoft.Extensions.DependencyInjection;
using Brateria.AskReply.Presentation.Interfaces;

namespace Brateria.AskReply.Presentation.Extensions;

public static class PresentationExtensions
{
    public static IServiceCollection InstallAskReplyPresentation(
        this IServiceCollection services)
    {
        services.AddScoped<SearchQueryInterface>();
        services.AddScoped<SearchResultInterface>();
        return services;
    }
}
