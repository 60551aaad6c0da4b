/*
 * Decides whether a consumer's exception is logged and skipped, or reaches the publisher's caller.
 */
namespace IxneLio.Core.Events;

public enum EventBusErrorPolicy
{
    ContinueAndLog = 0,
    StopAndThrow = 1
}
