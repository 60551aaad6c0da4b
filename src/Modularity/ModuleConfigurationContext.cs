/*
 * Hands the builder's service collection and configuration to a module's ConfigureServices, so a
 * module can read settings while registering services; both are set once at construction.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace IxneLio.Core.Modularity;

public sealed class ModuleConfigurationContext
{
    public ModuleConfigurationContext(IServiceCollection services, IConfiguration configuration)
    {
        Services = services;
        Configuration = configuration;
    }

    public IServiceCollection Services { get; }

    public IConfiguration Configuration { get; }
}
