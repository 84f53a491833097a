namespace ZenvoMex.Contracts.Forwarding;

/// <summary>
/// <c>ConnectionClosed</c> event — one client connection to a running forward ended. The live connections
/// of a forward are its <c>ConnectionOpened</c> events minus its <c>ConnectionClosed</c> events.
/// </summary>
public sealed record ConnectionClosed : PortForwardEvent;
