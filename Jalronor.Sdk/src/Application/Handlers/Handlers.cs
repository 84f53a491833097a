/*
 * The five handler contracts that the dispatcher closes over a message and result type, and that
 * the registration scan looks for. Each constraint ties the handled message to the result it
 * declares, and the message parameter is contravariant.
 */
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Application.Handlers;

public interface IQueryHandler<in TQuery, TResult>
    where TQuery : IQuery<TResult>
{
    Task<TResult> HandleAsync(TQuery query, CancellationToken cancellationToken);
}

public interface IStreamQueryHandler<in TQuery, TItem>
    where TQuery : IStreamQuery<TItem>
{
    /// <summary>
    /// Returns the stream itself; the dispatcher hands it to the caller without enumerating it.
    /// </summary>
    IAsyncEnumerable<TItem> Handle(TQuery query, CancellationToken cancellationToken);
}

public interface ICommandHandler<in TCommand>
    where TCommand : ICommand
{
    Task HandleAsync(TCommand command, CancellationToken cancellationToken);
}

public interface ICommandHandler<in TCommand, TResult>
    where TCommand : ICommand<TResult>
{
    Task<TResult> HandleAsync(TCommand command, CancellationToken cancellationToken);
}

public interface IStreamCommandHandler<in TCommand, TItem>
    where TCommand : IStreamCommand<TItem>
{
    IAsyncEnumerable<TItem> Handle(TCommand command, CancellationToken cancellationToken);
}
