using System.Net;

namespace Jalronor.Sdk.ApiClient.Results;

/// <summary>Why a call to the API did not succeed: the status it answered with, its own problem
/// code and its wording; <see cref="ApiCalls.UnreachableCode"/> or <see cref="ApiCalls.TimeoutCode"/>
/// with no status when no answer came.</summary>
public sealed record ApiProblem
{
    public HttpStatusCode Status { get; init; }

    public string? Code { get; init; }

    public string? Detail { get; init; }
}
