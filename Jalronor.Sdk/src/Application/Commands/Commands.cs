namespace Jalronor.Sdk.Application.Commands;

/// <summary>A command that gives nothing back.</summary>
public interface ICommand;

/// <summary>A command that gives a <typeparamref name="TResult"/> back.</summary>
public interface ICommand<TResult>;

/// <summary>A command answered by a stream of items.</summary>
public interface IStreamCommand<TItem>;
