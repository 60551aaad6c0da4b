/*
 * A module implements this to register its services through the given context.
 */
namespace IxneLio.Core.Modularity;

public interface IIxneLioModule
{
    void ConfigureServices(ModuleConfigurationContext context);
}
