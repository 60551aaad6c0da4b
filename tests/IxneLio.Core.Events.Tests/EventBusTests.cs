using System.Reflection;
using IxneLio.Core.Events;
using IxneLio.Core.Modularity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Testing;
using Xunit;

namespace IxneLio.Core.Events.Tests;

public sealed class EventBusTests
{
    [Fact]
    public async Task Publish_RunsEveryConsumerOfTheCallingAssemblyInRegistrationOrder()
    {
        var @event = new JobEvent();

        // With no assemblies passed, the scan covers this test assembly, so FirstConsumer and
        // SecondConsumer both handle JobEvent.
        await CreatePublisher().PublishAsync(@event);

        // The first consumer awaits before recording, so consumers run concurrently would swap.
        Assert.Equal([nameof(FirstConsumer), nameof(SecondConsumer)], @event.Seen);
    }

    [Fact]
    public async Task Register_ScansARepeatedAssemblyOnceAndRegistersEachHandledEventType()
    {
        var assembly = typeof(EventBusTests).Assembly;
        // Passing the assembly twice would double every Seen entry if each copy were scanned.
        var publisher = CreatePublisher(assemblies: [assembly, assembly]);
        var ping = new PingEvent();
        var pong = new PongEvent();

        await publisher.PublishAsync(ping);
        await publisher.PublishAsync(pong);

        // PingPongConsumer implements two consumer interfaces, so it must be registered for both
        // event types.
        Assert.Equal([nameof(PingPongConsumer)], ping.Seen);
        Assert.Equal(["pong"], pong.Seen);
    }

    [Fact]
    public async Task Configure_SectionSetsThePolicyAndTheCodeDelegateOverridesIt()
    {
        var settings = new Dictionary<string, string?> { ["IxneLio:EventBus:ErrorPolicy"] = "StopAndThrow" };
        var overridden = new FailingEvent();

        await Assert.ThrowsAsync<InvalidOperationException>(
            () => CreatePublisher(settings: settings).PublishAsync(new FailingEvent()));
        // The same section is present here, yet the delegate's Continue policy wins and
        // AfterFailureConsumer runs.
        await CreatePublisher(o => o.OnErrorContinue(), settings).PublishAsync(overridden);

        Assert.Equal([nameof(AfterFailureConsumer)], overridden.Seen);
    }

    [Fact]
    public void Configure_UnsupportedBusTypeFailsAtStartup()
    {
        // The failure comes while the publisher is built, before anything is published.
        var settings = new Dictionary<string, string?> { ["IxneLio:EventBus:BusType"] = "7" };

        Assert.Throws<InvalidOperationException>(() => CreatePublisher(settings: settings));
    }

    [Fact]
    public async Task ErrorPolicy_DefaultLogsTheFailureAndRunsTheNextConsumer()
    {
        var logs = new FakeLoggerProvider();
        var @event = new FailingEvent();

        await CreatePublisher(logs: logs).PublishAsync(@event);

        Assert.Equal([nameof(AfterFailureConsumer)], @event.Seen);
        // Exactly one error entry is expected, carrying the consumer's exception.
        var entry = Assert.Single(logs.Collector.GetSnapshot(), e => e.Level == LogLevel.Error);
        Assert.Equal("boom", entry.Exception?.Message);
    }

    [Fact]
    public async Task ErrorPolicy_OnErrorThrowReachesTheCallerAndSkipsTheRest()
    {
        var @event = new FailingEvent();

        var exception = await Assert.ThrowsAsync<InvalidOperationException>(
            () => CreatePublisher(o => o.OnErrorThrow()).PublishAsync(@event));

        Assert.Equal("boom", exception.Message);
        // ThrowingConsumer is declared before AfterFailureConsumer, so under Throw nothing is
        // recorded.
        Assert.Empty(@event.Seen);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task StopProcessing_EndsDeliveryEvenWhenTheStoppingConsumerThrows(bool throwAfterStop)
    {
        // StoppingConsumer is declared before LateConsumer; an empty Seen proves LateConsumer was
        // skipped.
        var @event = new StopEvent { ThrowAfterStop = throwAfterStop };

        await CreatePublisher().PublishAsync(@event);

        Assert.Empty(@event.Seen);
    }

    // Builds the publisher the way an app does; AddEventBus is called from this assembly.
    private static IEventPublisher CreatePublisher(
        Action<EventBusOptions>? configure = null,
        Dictionary<string, string?>? settings = null,
        FakeLoggerProvider? logs = null,
        Assembly[]? assemblies = null)
    {
        // A fake provider is always added, so the bus's loggers resolve even when a test ignores
        // the logs.
        var services = new ServiceCollection().AddLogging(logging => logging.AddProvider(logs ?? new FakeLoggerProvider()));
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();

        // An empty array stands for no assemblies, which makes the scan fall back to this
        // assembly.
        new IxneLioBuilder(services, configuration).AddEventBus(configure, assemblies ?? []);

        return services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<IEventPublisher>();
    }
}

// Each test publishes its own event type, since the scan registers every consumer here.
public abstract class RecordedEvent
{
    public List<string> Seen { get; } = [];
}

public sealed class JobEvent : RecordedEvent;

public sealed class PingEvent : RecordedEvent;

public sealed class PongEvent : RecordedEvent;

public sealed class FailingEvent : RecordedEvent;

public sealed class StopEvent : RecordedEvent, IStopProcessingEvent
{
    public bool StopProcessing { get; set; }

    public bool ThrowAfterStop { get; init; }
}

// Records the consumer's name, so a test sees who ran and in what order.
public abstract class RecordingConsumer<T> : IConsumer<T> where T : RecordedEvent
{
    public virtual Task HandleEventAsync(T eventMessage, CancellationToken cancellationToken = default)
    {
        eventMessage.Seen.Add(GetType().Name);
        return Task.CompletedTask;
    }
}

public sealed class FirstConsumer : RecordingConsumer<JobEvent>
{
    public override async Task HandleEventAsync(JobEvent eventMessage, CancellationToken cancellationToken = default)
    {
        await Task.Delay(50, cancellationToken);
        await base.HandleEventAsync(eventMessage, cancellationToken);
    }
}

public sealed class SecondConsumer : RecordingConsumer<JobEvent>;

public sealed class PingPongConsumer : RecordingConsumer<PingEvent>, IConsumer<PongEvent>
{
    public Task HandleEventAsync(PongEvent eventMessage, CancellationToken cancellationToken = default)
    {
        eventMessage.Seen.Add("pong");
        return Task.CompletedTask;
    }
}

// Open generic, so the scan must skip it; registered, it fails the provider's build.
public sealed class AnyEventConsumer<T> : RecordingConsumer<T> where T : RecordedEvent;

public sealed class ThrowingConsumer : IConsumer<FailingEvent>
{
    public Task HandleEventAsync(FailingEvent eventMessage, CancellationToken cancellationToken = default) =>
        throw new InvalidOperationException("boom");
}

public sealed class AfterFailureConsumer : RecordingConsumer<FailingEvent>;

public sealed class StoppingConsumer : IConsumer<StopEvent>
{
    public Task HandleEventAsync(StopEvent eventMessage, CancellationToken cancellationToken = default)
    {
        eventMessage.StopProcessing = true;
        // The flag is set before throwing, so delivery must stop even though the consumer fails.
        return eventMessage.ThrowAfterStop ? throw new InvalidOperationException("boom") : Task.CompletedTask;
    }
}

public sealed class LateConsumer : RecordingConsumer<StopEvent>;
