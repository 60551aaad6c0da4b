/*
 * Handles one event type; the in-memory publisher awaits each registered implementation in turn.
 */
namespace IxneLio.Core.Events;

public interface IConsumer<T>
{
    Task HandleEventAsync(T eventMessage, CancellationToken cancellationToken = default);
}
