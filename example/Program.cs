/*
 * Reads standard input line by line and publishes each line as a LineEvent for the consumers
 * below, which echo it; the first rejects empty lines and the second flags the word stop.
 */
using IxneLio.Core.Events;
using IxneLio.Core.Modularity;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

// The host supplies configuration (the command line included) and console logging.
var builder = Host.CreateApplicationBuilder(args);
// The event bus must be added before Build, because the host's service collection is fixed once
// built.
new IxneLioBuilder(builder.Services, builder.Configuration).AddEventBus();

using var host = builder.Build();
using var scope = host.Services.CreateScope();
var publisher = scope.ServiceProvider.GetRequiredService<IEventPublisher>();

// ReadLine returns null at end of input, which ends the loop; an empty line still matches and is
// published.
while (Console.ReadLine() is { } line)
{
    await publisher.PublishAsync(new LineEvent(line));
}

public sealed class LineEvent : IStopProcessingEvent
{
    public LineEvent(string text)
    {
        Text = text;
    }

    public string Text { get; }

    public bool StopProcessing { get; set; }
}

// Consumers are registered, and so run, in the order they are declared here.
public sealed class FirstConsumer : IConsumer<LineEvent>
{
    public Task HandleEventAsync(LineEvent eventMessage, CancellationToken cancellationToken = default)
    {
        Console.WriteLine($"first: '{eventMessage.Text}'");
        // The line is printed before an empty one raises the exception.
        return eventMessage.Text.Length == 0 ? throw new ArgumentException("empty line") : Task.CompletedTask;
    }
}

public sealed class SecondConsumer : IConsumer<LineEvent>
{
    public Task HandleEventAsync(LineEvent eventMessage, CancellationToken cancellationToken = default)
    {
        Console.WriteLine($"second: '{eventMessage.Text}'");
        // Only the exact, case-sensitive text stop sets the flag; any other line sets it back to
        // false.
        eventMessage.StopProcessing = eventMessage.Text == "stop";
        return Task.CompletedTask;
    }
}

public sealed class ThirdConsumer : IConsumer<LineEvent>
{
    public Task HandleEventAsync(LineEvent eventMessage, CancellationToken cancellationToken = default)
    {
        Console.WriteLine($"third: '{eventMessage.Text}'");
        return Task.CompletedTask;
    }
}
