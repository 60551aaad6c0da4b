/*
 * Lists the bus transports; InMemory is the only one the module accepts.
 */
namespace IxneLio.Core.Events;

public enum EventBusType
{
    InMemory = 0
}
