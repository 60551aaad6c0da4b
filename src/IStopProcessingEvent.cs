/*
 * Lets an event tell the in-memory publisher to skip the remaining consumers.
 */
namespace IxneLio.Core.Events;

public interface IStopProcessingEvent
{
    bool StopProcessing { get; set; }
}
