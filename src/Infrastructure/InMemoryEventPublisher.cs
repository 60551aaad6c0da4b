/*
 * Resolves every IConsumer<TEvent> from the publisher's scope and awaits them one at a time. Under
 * ContinueAndLog, a consumer's exception is logged and the next consumer runs. Under StopAndThrow,
 * the exception propagates and the remaining consumers are not called.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace IxneLio.Core.Events.Infrastructure;

internal sealed class InMemoryEventPublisher : IEventPublisher
{
    private readonly IServiceProvider _serviceProvider;
    private readonly EventBusOptions _options;
    private readonly ILogger<InMemoryEventPublisher> _logger;

    public InMemoryEventPublisher(
        IServiceProvider serviceProvider,
        EventBusOptions options,
        ILogger<InMemoryEventPublisher> logger)
    {
        _serviceProvider = serviceProvider;
        _options = options;
        _logger = logger;
    }

    public async Task PublishAsync<TEvent>(TEvent @event, CancellationToken cancellationToken = default)
    {
        // Consumers are looked up by the generic argument, not the runtime type, so publishing a
        // base-typed variable reaches only consumers of that base type.
        var consumers = _serviceProvider.GetServices<IConsumer<TEvent>>();

        foreach (var consumer in consumers)
        {
            try
            {
                await consumer.HandleEventAsync(@event, cancellationToken);
            }
            catch (Exception exception) when (_options.ErrorPolicy == EventBusErrorPolicy.ContinueAndLog)
            {
                _logger.LogError(
                    exception,
                    "Consumer {Consumer} threw while handling {Event}.",
                    consumer.GetType().FullName,
                    typeof(TEvent).FullName);
            }

            // The flag is checked after every consumer, including one whose exception was logged,
            // so a consumer that sets it stops the ones after it.
            if (@event is IStopProcessingEvent stopProcessingEvent && stopProcessingEvent.StopProcessing)
            {
                break;
            }
        }
    }
}
