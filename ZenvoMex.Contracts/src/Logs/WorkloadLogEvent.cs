namespace ZenvoMex.Contracts.Logs;

/// <summary>
/// One message a workload logs streams as it resolves its pods and follows them: the pods found, the
/// containers they carry, the lines they log, the pods that come and go, and the refusal that stops it.
/// </summary>
public abstract record WorkloadLogEvent;
