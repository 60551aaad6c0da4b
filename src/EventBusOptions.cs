/*
 * Holds the bus type and error policy, which default to in-memory and continue-and-log. Each
 * fluent method sets one value and returns the same instance, so calls can be chained in the
 * configure delegate.
 */
namespace IxneLio.Core.Events;

public sealed class EventBusOptions
{
    public EventBusType BusType { get; set; } = EventBusType.InMemory;
    public EventBusErrorPolicy ErrorPolicy { get; set; } = EventBusErrorPolicy.ContinueAndLog;

    public EventBusOptions UseInMemory()
    {
        BusType = EventBusType.InMemory;
        return this;
    }

    public EventBusOptions OnErrorContinue()
    {
        ErrorPolicy = EventBusErrorPolicy.ContinueAndLog;
        return this;
    }

    public EventBusOptions OnErrorThrow()
    {
        ErrorPolicy = EventBusErrorPolicy.StopAndThrow;
        return this;
    }
}
