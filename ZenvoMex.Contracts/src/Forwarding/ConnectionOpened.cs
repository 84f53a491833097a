namespace ZenvoMex.Contracts.Forwarding;

/// <summary>
/// <c>ConnectionOpened</c> event — one client connection arrived at a running forward. The live connections
/// of a forward are its <c>ConnectionOpened</c> events minus its <c>ConnectionClosed</c> events.
/// </summary>
public sealed record ConnectionOpened : PortForwardEvent;
