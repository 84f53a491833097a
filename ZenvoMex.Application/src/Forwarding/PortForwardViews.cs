namespace ZenvoMex.Application.Forwarding;

using ZenvoMex.Domain.Forwarding;

/// <summary>The window's parsing of the ports it types, without the shapes of the forwarding domain.</summary>
public static class PortForwardViews
{
    /// <summary>The port that lets the operating system pick a free one.</summary>
    public const int AnyFreePort = PortForward.AnyFreePort;

    /// <summary>The target port an editor's text names, when it names one.</summary>
    public static int? RemotePortOf(string text) => PortForward.RemotePortOf(text);

    /// <summary>The local port an editor's text names, when it names one.</summary>
    public static int? LocalPortOf(string text) => PortForward.LocalPortOf(text);
}
