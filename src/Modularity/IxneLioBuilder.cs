using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace IxneLio.Core.Modularity;

public sealed class IxneLioBuilder
{
    private readonly IServiceCollection _services;
    private readonly IConfiguration _configuration;

    // The application hands in its own services and configuration, e.g. a generic host's.
    public IxneLioBuilder(IServiceCollection services, IConfiguration configuration)
    {
        _services = services;
        _configuration = configuration;
    }

    public IxneLioBuilder AddModule(IIxneLioModule module)
    {
        // A module registers its services as soon as it is added.
        module.ConfigureServices(new ModuleConfigurationContext(_services, _configuration));
        return this;
    }
}
