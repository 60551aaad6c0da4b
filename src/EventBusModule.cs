/*
 * Builds event bus options from the IxneLio:EventBus configuration section and then the caller's
 * delegate, and registers them as a singleton. It then registers the in-memory publisher and, by
 * reflection, every concrete consumer class in the given assemblies. Each consumer is registered
 * as scoped, once for each closed IConsumer<> interface it implements.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using IxneLio.Core.Events.Infrastructure;
using IxneLio.Core.Modularity;
using System.Reflection;

namespace IxneLio.Core.Events;

public sealed class EventBusModule : IIxneLioModule
{
    internal const string ConfigurationSection = "IxneLio:EventBus";

    private readonly Action<EventBusOptions>? _configure;
    private readonly Assembly[] _assemblies;

    public EventBusModule(Action<EventBusOptions>? configure, Assembly[] assemblies)
    {
        _configure = configure;
        _assemblies = assemblies ?? Array.Empty<Assembly>();
    }

    public void ConfigureServices(ModuleConfigurationContext context)
    {
        var options = new EventBusOptions();
        // Binding runs before the delegate, so values set in code override configured ones.
        context.Configuration.GetSection(ConfigurationSection).Bind(options);
        _configure?.Invoke(options);

        // The publisher receives this instance through its constructor to read the error policy.
        context.Services.AddSingleton(options);

        switch (options.BusType)
        {
            case EventBusType.InMemory:
                ConfigureInMemoryEventBus(context, _assemblies);
                break;

            default:
                // Any BusType other than InMemory stops startup here.
                throw new InvalidOperationException($"Unsupported {nameof(EventBusType)}: {options.BusType}.");
        }
    }

    private static void ConfigureInMemoryEventBus(ModuleConfigurationContext context, Assembly[] assemblies)
    {
        context.Services.AddScoped<IEventPublisher, InMemoryEventPublisher>();
        RegisterConsumers(context.Services, assemblies);
    }

    private static void RegisterConsumers(IServiceCollection services, Assembly[] assemblies)
    {
        // Distinct keeps an assembly that was passed twice from being scanned twice.
        foreach (var assembly in assemblies.Distinct())
        {
            foreach (var type in assembly.GetTypes())
            {
                // Abstract classes, interfaces and open generic types are skipped because the
                // container cannot build them as implementations.
                if (type is not { IsAbstract: false, IsInterface: false, IsClass: true, ContainsGenericParameters: false })
                {
                    continue;
                }

                foreach (var contract in type.GetInterfaces())
                {
                    if (!contract.IsGenericType || contract.GetGenericTypeDefinition() != typeof(IConsumer<>))
                    {
                        continue;
                    }

                    // A class implementing IConsumer<A> and IConsumer<B> gets two registrations,
                    // and TryAddEnumerable skips a pair that is already registered.
                    services.TryAddEnumerable(ServiceDescriptor.Scoped(contract, type));
                }
            }
        }
    }
}
