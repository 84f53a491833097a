namespace ZenvoMex.Contracts.Logs;

// The stream finished on its own: the container stopped logging. Distinct from
// `Stop()`, which the view model raises itself and which produces no event at all.
public sealed record LogEnded : PodLogEvent;
