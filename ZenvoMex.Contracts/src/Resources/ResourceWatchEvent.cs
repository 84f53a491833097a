/*
 * Watch-stream notices: an interruption that carries a message, and a resumption that carries
 * nothing.
 */
namespace ZenvoMex.Contracts.Resources;

public abstract record ResourceWatchEvent;

public sealed record ResourceWatchInterrupted : ResourceWatchEvent
{
    public required string Message { get; init; }
}

public sealed record ResourceWatchResumed : ResourceWatchEvent;
