using Jalronor.Sdk.Domain;

namespace ZenvoMex.Application.Terminals;

/// <summary>The outcome of asking a cluster for a shell in one container of one pod.</summary>
public sealed class PodExecution
{
    /// <summary>Initialize a new <see cref="PodExecution"/>.</summary>
    private PodExecution(IPodTerminalSession? session, Result outcome, bool commandNotFound)
    {
        Session = session;
        Outcome = outcome;
        CommandNotFound = commandNotFound;
    }

    /// <summary>The open session; <see langword="null"/> unless the shell was started.</summary>
    public IPodTerminalSession? Session { get; }

    /// <summary>Whether the shell was really started, or precisely why it was not.</summary>
    public Result Outcome { get; }

    /// <summary>Whether the refusal is that the program to run was not found.</summary>
    public bool CommandNotFound { get; }

    /// <summary>A running shell.</summary>
    public static PodExecution Started(IPodTerminalSession session)
    {
        // Started rejects null and the failure factories pass null, so Session is non-null exactly
        // when Outcome is a success.
        System.ArgumentNullException.ThrowIfNull(session);
        // CommandNotFound is true only when built by NotFound, and so always with a failure.
        return new(session, Result.Success(), false);
    }

    /// <summary>A failed attempt; no shell is running now.</summary>
    public static PodExecution Failed(Error error) => new(null, Result.Failure(error), false);

    /// <summary>A refusal whose reason is that the shell to run does not exist in the container.</summary>
    public static PodExecution NotFound(Error error) => new(null, Result.Failure(error), true);
}
