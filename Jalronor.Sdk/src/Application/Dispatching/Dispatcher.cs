/*
 * Routes each message to the handler closed over the message's runtime type. Each public method
 * picks an open handler definition and the result type, if there is one. Call closes that
 * definition over the message's type, resolves it from the provider, and invokes its handling
 * method by reflection. The reflected method is looked up once per message and handler type, in a
 * static cache shared by every dispatcher.
 */
using System.Collections.Concurrent;
using System.Reflection;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Application.Dispatching;

/// <summary>
/// Finds the handler of a message by the message's runtime type (a command typed only as
/// <c>ICommand&lt;T&gt;</c> still reaches its own handler) and calls it.
/// </summary>
public sealed class Dispatcher(IServiceProvider services) : IDispatcher
{
    /// <summary>
    /// GetOrAdd may run the factory more than once when called concurrently, which only repeats the
    /// same lookup.
    /// </summary>
    static readonly ConcurrentDictionary<(Type Message, Type Handler), Func<object, object, CancellationToken, object>> Calls = new();

    public Task<TResult> QueryAsync<TResult>(IQuery<TResult> query, CancellationToken cancellationToken = default) =>
        (Task<TResult>)Call(query, typeof(IQueryHandler<,>), typeof(TResult), nameof(IQueryHandler<IQuery<TResult>, TResult>.HandleAsync), cancellationToken);

    public Task SendAsync(ICommand command, CancellationToken cancellationToken = default) =>
        (Task)Call(command, typeof(ICommandHandler<>), null, nameof(ICommandHandler<ICommand>.HandleAsync), cancellationToken);

    public Task<TResult> SendAsync<TResult>(ICommand<TResult> command, CancellationToken cancellationToken = default) =>
        (Task<TResult>)Call(command, typeof(ICommandHandler<,>), typeof(TResult), nameof(ICommandHandler<ICommand<TResult>, TResult>.HandleAsync), cancellationToken);

    public IAsyncEnumerable<TItem> Stream<TItem>(IStreamQuery<TItem> query, CancellationToken cancellationToken = default) =>
        (IAsyncEnumerable<TItem>)Call(query, typeof(IStreamQueryHandler<,>), typeof(TItem), nameof(IStreamQueryHandler<IStreamQuery<TItem>, TItem>.Handle), cancellationToken);

    public IAsyncEnumerable<TItem> Stream<TItem>(IStreamCommand<TItem> command, CancellationToken cancellationToken = default) =>
        (IAsyncEnumerable<TItem>)Call(command, typeof(IStreamCommandHandler<,>), typeof(TItem), nameof(IStreamCommandHandler<IStreamCommand<TItem>, TItem>.Handle), cancellationToken);

    object Call(object message, Type openHandler, Type? resultType, string method, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(message);
        var messageType = message.GetType();
        // For example, a query typed as IQuery<Report> whose runtime type is FindReport closes
        // IQueryHandler<,> into IQueryHandler<FindReport, Report>. A plain ICommand has no result
        // type, so ICommandHandler<> is closed over the message type alone.
        var handlerType = resultType is null ? openHandler.MakeGenericType(messageType) : openHandler.MakeGenericType(messageType, resultType);
        var handler = services.GetService(handlerType)
            ?? throw new InvalidOperationException($"No handler is registered for {messageType.FullName}.");
        // The method name goes in as the factory's argument, so the lambda stays static and
        // captures nothing.
        var call = Calls.GetOrAdd((messageType, handlerType), static (key, name) =>
        {
            var invoked = key.Handler.GetMethod(name, BindingFlags.Public | BindingFlags.Instance)!;
            return (handler, message, token) => invoked.Invoke(handler, [message, token])!;
        }, method);
        try
        {
            return call(handler, message, cancellationToken);
        }
        catch (TargetInvocationException invocation) when (invocation.InnerException is { } inner)
        {
            // Rethrows the handler's own exception with its stack, rather than the reflection
            // wrapper; the throw after it is never reached.
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(inner);
            throw;
        }
    }
}
