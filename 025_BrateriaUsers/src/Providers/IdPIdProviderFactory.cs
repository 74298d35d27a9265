/*
 * Hands out IIdPIdProvider instances by resolving the concrete IdPIdProvider from the injected
 * service provider. GetRequiredService throws InvalidOperationException when that concrete type is
 * not registered.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;

namespace Brateria.Users.Providers;

[ScopedLifetime]
internal sealed class IdPIdProviderFactory : IIdPIdProviderFactory
{
    private readonly IServiceProvider _serviceProvider;
    private readonly IConfiguration _configuration;
    
    public IdPIdProviderFactory(IServiceProvider serviceProvider, IConfiguration configuration)
    {
        _serviceProvider = serviceProvider;
        _configuration = configuration;
    }
    
    public IIdPIdProvider CreateProvider()
    {
        return _serviceProvider.GetRequiredService<IdPIdProvider>();
    }
}
