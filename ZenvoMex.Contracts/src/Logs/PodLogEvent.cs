namespace ZenvoMex.Contracts.Logs;

// Everything a running stream can say, as cases a consumer can switch over.
public abstract record PodLogEvent;
