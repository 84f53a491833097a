namespace Jalronor.Sdk.ApiClient.Results;

/// <summary>What a call to the API came to: success, or the <see cref="Problem"/> it met.</summary>
public class ApiResult
{
    public ApiProblem? Problem { get; init; }

    public bool IsSuccess => Problem is null;

    public bool IsFailure => !IsSuccess;
}

/// <summary>What a call to the API came to, with the <see cref="Value"/> it answered on success.</summary>
public sealed class ApiResult<T> : ApiResult
{
    public T? Value { get; init; }
}
