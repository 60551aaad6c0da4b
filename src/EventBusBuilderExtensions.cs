/*
 * Adds the event bus module to the builder, handing it the caller's options delegate and the
 * assemblies to scan for consumers.
 */
using IxneLio.Core.Modularity;
using System.Reflection;

namespace IxneLio.Core.Events;

public static class EventBusBuilderExtensions
{
    public static IxneLioBuilder AddEventBus(
        this IxneLioBuilder builder,
        Action<EventBusOptions>? configure = null,
        params Assembly[] assemblies)
    {
        // With no assemblies passed, only the assembly that called AddEventBus is scanned.
        var resolvedAssemblies = assemblies.Length > 0
            ? assemblies
            : [Assembly.GetCallingAssembly()];

        return builder.AddModule(new EventBusModule(configure, resolvedAssemblies));
    }
}
