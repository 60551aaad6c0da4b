/*
 * Delivers an event to the consumers registered for the generic argument TEvent.
 */
namespace IxneLio.Core.Events;

public interface IEventPublisher
{
    Task PublishAsync<TEvent>(TEvent @event, CancellationToken cancellationToken = default);
}
