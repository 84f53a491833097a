namespace Jalronor.Sdk.Domain;

/// <summary>The outcome of an operation that gives nothing back: a success, or a failure with its error.</summary>
public sealed class Result
{
    static readonly Result Succeeded = new(null);

    Result(Error? error) => Error = error;

    /// <summary>The error of a failure; null on a success.</summary>
    public Error? Error { get; }

    public bool IsSuccess => Error is null;

    public bool IsFailure => Error is not null;

    public static Result Success() => Succeeded;

    public static Result Failure(Error error) => new(error ?? throw new ArgumentNullException(nameof(error)));
}
