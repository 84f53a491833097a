/*
 * Checks the dispatcher built by AddApplication from this assembly's handlers. Each message is
 * routed to the handler registered for its type: a query, a command and a stream query. A message
 * with no handler raises InvalidOperationException. A handler's own exception reaches the caller
 * unchanged.
 */
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.DependencyInjection;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Tests;

public sealed record Doubled(int Value) : IQuery<int>;

public sealed record Counted(int To) : IStreamQuery<int>;

public sealed record Named(string Name) : ICommand<string>;

public sealed record Unhandled : IQuery<int>;

public sealed class DoubledHandler : IQueryHandler<Doubled, int>
{
    public Task<int> HandleAsync(Doubled query, CancellationToken cancellationToken) => Task.FromResult(query.Value * 2);
}

/// <summary>
/// Yields 1 to To. A To of 0 or less yields nothing.
/// </summary>
public sealed class CountedHandler : IStreamQueryHandler<Counted, int>
{
    /// <summary>
    /// EnumeratorCancellation links this token to one passed through WithCancellation.
    /// </summary>
    public async IAsyncEnumerable<int> Handle(Counted query, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        for (var at = 1; at <= query.To; at++)
        {
            // Yield makes each item arrive asynchronously, so the dispatcher's stream must await
            // between items.
            await Task.Yield();
            yield return at;
        }
    }
}

public sealed class NamedHandler : ICommandHandler<Named, string>
{
    /// <summary>
    /// The throw happens when HandleAsync is called rather than inside the returned task, because
    /// the method is not async.
    /// </summary>
    public Task<string> HandleAsync(Named command, CancellationToken cancellationToken) =>
        command.Name.Length == 0 ? throw new ArgumentException("empty") : Task.FromResult("hello " + command.Name);
}

public class DispatcherTests
{
    /// <summary>
    /// Each call builds a new provider with scope validation and takes the dispatcher from a new
    /// scope.
    /// </summary>
    static IDispatcher Dispatcher() =>
        new ServiceCollection().AddApplication(typeof(DispatcherTests).Assembly).BuildServiceProvider(true)
            .CreateScope().ServiceProvider.GetRequiredService<IDispatcher>();

    [Fact]
    public async Task Registered_handlers_answer_by_the_message_runtime_type()
    {
        var dispatcher = Dispatcher();
        // The static type is only the interface, so routing must use the runtime type, Named.
        ICommand<string> typedOnlyAsTheInterface = new Named("pod");

        Assert.Equal(42, await dispatcher.QueryAsync(new Doubled(21)));
        Assert.Equal("hello pod", await dispatcher.SendAsync(typedOnlyAsTheInterface));
        Assert.Equal(new[] { 1, 2, 3 }, await dispatcher.Stream(new Counted(3)).ToArrayAsync());
    }

    [Fact]
    public async Task A_message_without_a_handler_and_a_failing_handler_throw_their_own_errors()
    {
        var dispatcher = Dispatcher();

        await Assert.ThrowsAsync<InvalidOperationException>(() => dispatcher.QueryAsync(new Unhandled()));
        // The test expects the handler's ArgumentException itself, with its message "empty", not a
        // wrapped exception.
        var thrown = await Assert.ThrowsAsync<ArgumentException>(() => dispatcher.SendAsync(new Named("")));
        Assert.Equal("empty", thrown.Message);
    }
}
